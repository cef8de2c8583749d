/*
 * Builds a per-step report on order, shipment, outstanding and main-warehouse quantities per
 * merchant, depot and clothing item, then pivots them by size into a result table. GetData1 is
 * called once per step, chosen by the exec_step parameter. Steps 2 to 5 add rows into the working
 * table named by exec_temptable, tagged '1_' to '4_'. Step 6 pivots those rows and returns the
 * builder's TableName. GetSize supplies the size columns, ordered by showorder, for the styles
 * that AddPowerStyle loads into #sty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cloud.Public;
using Cloud.Public.BusinessLogic;
using Cloud.Public.Entity;

namespace RENVAREX.DefineReport.DataAccess
{
    /// <summary>
    /// Runs report SQL through SqlBuilderEntity and DbReport, and keeps no state of its own between
    /// calls.
    /// </summary>
    public class DAIndentInfo
    {
        /// <summary>
        /// Returns the distinct sizes used by clothing of the styles in #sty, ordered by the size
        /// table's showorder, so the pivoted size columns can be shown in that order.
        /// </summary>
        public DbArray GetSize(DbReport db, CloudParamEntity p)
        {
             SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
             // Fills #sty, which the query below filters on, so this call has to come before the
             // SQL is appended.
             sqlBuilder.AddPowerStyle(p);
             sqlBuilder.Sql.Append(@"
SELECT b.id AS size_id,b.sizeid
FROM b_clothing a (NOLOCK) 
INNER JOIN dbo.b_size b (NOLOCK) ON b.id=a.size_id
WHERE EXISTS(SELECT 1 FROM #sty t2 WHERE a.style_id=t2.id)
GROUP BY b.id,b.sizeid,b.showorder
ORDER BY b.showorder;");
             // The dates are passed exactly as given, without the day-start and day-end padding
             // that GetData1 adds.
             return sqlBuilder.Query(new { begdate = p.Get("filter_begdate").Value, enddate = p.Get("filter_enddate").Value });
        }            

        /// <summary>
        /// Appends only the SQL block for the current exec_step, runs it with the day-padded dates,
        /// and returns the builder's table name. Steps depend on earlier ones: step 4 reads the
        /// '1_' and '2_' rows that steps 2 and 3 leave, and step 6 pivots every row. flag only
        /// matters in step 6, where it picks the grouping of the output.
        /// </summary>
        public string GetData1(DbReport db, CloudParamEntity p, int flag)
        {
             SqlBuilderEntity sqlBuilder = new SqlBuilderEntity(db);
             List<string> arr = new List<string>();
             string ty = "";
             string tyorg = p.Get("filter_attr4").Value;
             string tylastday = p.Get("filter_attr5").Value;
             // The else-if chain means at most one code is added, so ty ends up as a single value
             // or the sentinel.
             if (p.Get("filter_attr1").Value == true.ToString())
             {
                 arr.Add("0");
             }
             else if (p.Get("filter_attr2").Value == true.ToString())
             {
                 arr.Add("1");
             }
             else if (p.Get("filter_attr3").Value == true.ToString())
             {
                 arr.Add("2");
             }

             // In the SQL, ty is only compared with the sentinel. If none of filter_attr1 to
             // filter_attr3 is "True", step 2 skips its indent insert, and only the move-plan
             // merge can add '1_' rows.
             if (arr.Count > 0)
             {
                 ty = string.Join(",", arr.ToArray());
             }
             else
             {
                 ty = "88888888";
             }
       
             // These calls fill #setdpt, #getdpt and #sty, which every step's SQL filters on.
             sqlBuilder.AddPowerSetdpt(p);
             sqlBuilder.AddPowerGetdpt(p);
             sqlBuilder.AddPowerStyle(p);
            // Creates an empty table with the #tmp1 columns as the @@temptable target. itemname
            // holds the row type tag, '1_' to '4_'.
            if (p.Get("exec_step").Value == "1,创建临时表")
            {
                sqlBuilder.Sql.AppendLine(@"
IF OBJECT_ID('tempdb..#tmp1') <> 0 DROP TABLE #tmp1;
CREATE TABLE #tmp1
(
    itemname VARCHAR(33),--类型 1_ 2_ 3_ 4_
    merchant_id bigint,
    depot_id bigint,
    clothing_id bigint,
    style_id bigint,
    color_id bigint,
    size_id bigint,
    sizeid VARCHAR(33),
    j_price DECIMAL(18,2),
    nums int
)

SELECT * INTO @@temptable FROM #tmp1;
");
            }
            
            // Step 2 writes the '1_' rows. Confirmed indents (sure>0, d_type<3) whose sure_date
            // falls in the range are summed per merchant, depot and clothing item. Receiving
            // depots with d_type 7 are excluded.
            if (p.Get("exec_step").Value == "2,1订补铺调货")
            {
                // {0} is ty, and {1} is filter_attr4 with single quotes doubled so it stays inside
                // the string literal. The MERGE adds confirmed move-plan quantities onto an
                // existing row with the same merchant, depot and clothing. For example, 5 from
                // indents plus 3 from a plan gives 8. Keys with no existing row are inserted as
                // new '1_' rows. Zero rows are deleted after each part.
                sqlBuilder.Sql.AppendLine(string.Format(@"
IF '{0}'<>'88888888'
BEGIN
    --1_ 1订补铺调货
    INSERT INTO {2}(itemname,merchant_id,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
    SELECT 
    '1_',
    d.merchant_id,
    d.depot_id,
    clo.id,clo.style_id,clo.color_id,clo.size_id,clo.sizeid,
    ISNULL(d.nums,0)
    FROM 
    b_clothing clo (NOLOCK) 
    INNER JOIN
    (
        SELECT m.id as merchant_id,a.depot_id,sub.clothing_id,SUM(sub.nums) as nums
        FROM u_indentsub sub (NOLOCK)
        INNER JOIN u_indent a (NOLOCK) ON a.id=sub.code
        INNER JOIN b_merchant m (NOLOCK) on a.merchant_id=m.id 
        WHERE
        (a.sure_date BETWEEN @begdate AND @enddate) 
        AND a.sure>0
        AND a.d_type<3
        AND EXISTS(SELECT 1 FROM #setdpt t0 WHERE a.setdepot_id=t0.id)
        AND EXISTS(SELECT 1 FROM #getdpt t1 INNER JOIN b_depot cc ON(t1.id=cc.id) WHERE a.depot_id=t1.id AND cc.d_type<>7)
        GROUP BY m.id,a.depot_id,sub.clothing_id
    ) d ON d.clothing_id=clo.id
    WHERE
    EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id)

    --清空ISNULL(nums,0)=0数据
    DELETE FROM {2} WHERE ISNULL(nums,0)=0;
END

IF '{1}'='True'
BEGIN
    --自营店的 1订补铺调货 将不包含跨区调货通知的数据,则加盟店的便包含此数据
    MERGE INTO {2} t
    USING
    (
        SELECT m.id AS merchant_id,aa.depot_id,
        bb.clothing_id,clo.style_id,clo.color_id,clo.size_id,clo.sizeid,sum(bb.nums) as nums
        FROM u_moveplan aa (NOLOCK)
        INNER JOIN u_moveplansub bb (NOLOCK) ON aa.id=bb.code
        INNER JOIN b_merchant m (NOLOCK) on aa.merchant_id=m.id 
        INNER JOIN b_clothing clo (NOLOCK) ON clo.id=bb.clothing_id
        WHERE 
        (aa.sure_date BETWEEN @begdate AND @enddate) 
        AND aa.sure>0
        AND aa.d_type=1
        AND (aa.selltype='订货' OR aa.selltype='补货')
        AND EXISTS(SELECT 1 FROM #setdpt t0 INNER JOIN b_depot cc ON(t0.id=cc.id) WHERE aa.setdepot_id=t0.id)
        AND EXISTS(SELECT 1 FROM #getdpt t1 INNER JOIN b_depot cc ON(t1.id=cc.id) WHERE aa.depot_id=t1.id AND cc.d_type<>7)
        AND EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id)
        GROUP BY m.id,aa.depot_id,bb.clothing_id,clo.style_id,clo.color_id,clo.size_id,clo.sizeid
    )s ON (t.merchant_id=s.merchant_id and t.depot_id=s.depot_id and t.clothing_id=s.clothing_id)
    WHEN NOT MATCHED THEN INSERT(itemname,merchant_id,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
    VALUES('1_',s.merchant_id,s.depot_id,s.clothing_id,s.style_id,s.color_id,s.size_id,s.sizeid,s.nums)
    WHEN MATCHED THEN UPDATE SET t.nums=ISNULL(t.nums,0)+s.nums;
    
    --清空ISNULL(nums,0)=0数据
    DELETE FROM {2} WHERE ISNULL(nums,0)=0;
END
", ty, (tyorg ?? "").Replace("'", "''"), p.Get("exec_temptable").Value));
            }

            // Step 3 writes the '2_' rows. Three sources are combined with UNION ALL and then
            // summed again per merchant, depot and clothing item, so one item can come from
            // several sources.
            if (p.Get("exec_step").Value == "3,2发货")
            {
                // The first branch covers depots with d_type above 79, linked back to an indent
                // with d_type<3. The second covers depots with d_type below 79, except 7. The
                // third covers u_msell records whose selltype is one of the three listed values.
                sqlBuilder.Sql.AppendLine(string.Format(@"
--2_ 2发货
INSERT INTO {0}(itemname,merchant_id,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
SELECT 
'2_',
k.merchant_id,
k.depot_id,
clo.id,clo.style_id,clo.color_id,clo.size_id,clo.sizeid,
ISNULL(k.nums,0)
FROM 
b_clothing clo
INNER JOIN 
(
    SELECT a.merchant_id,a.depot_id,a.clothing_id,SUM(nums) AS nums
    FROM 
    (
        SELECT m.id as merchant_id,a.depot_id,sub.clothing_id,SUM(sub.nums) as nums
        FROM u_sell a (NOLOCK) 
        INNER JOIN u_sellsub sub (NOLOCK) ON a.id=sub.code
        INNER JOIN u_quota q (NOLOCK)ON a.cz_id=q.id
        INNER JOIN u_indent i (NOLOCK)ON i.id=q.cz_id
        INNER JOIN b_merchant m (NOLOCK) on a.merchant_id=m.id 
        WHERE
        (a.sure_date BETWEEN @begdate AND @enddate) 
        AND a.sure>0
        AND i.d_type<3
        AND EXISTS(SELECT 1 FROM #setdpt t0 WHERE a.setdepot_id=t0.id)
        AND EXISTS(SELECT 1 FROM #getdpt t1 INNER JOIN b_depot aa ON aa.id=t1.id WHERE a.depot_id=t1.id AND aa.d_type>79)
        GROUP BY m.id,a.depot_id,sub.clothing_id
        
        UNION ALL

        SELECT m.id as merchant_id,a.depot_id,sub.clothing_id,SUM(sub.nums) as nums
        FROM u_sell a (NOLOCK) 
        INNER JOIN u_sellsub sub (NOLOCK) ON a.id=sub.code
        INNER JOIN b_merchant m (NOLOCK) on a.merchant_id=m.id 
        WHERE
        (a.sure_date BETWEEN @begdate AND @enddate) 
        AND a.sure>0
        AND EXISTS(SELECT 1 FROM #setdpt t0 WHERE a.setdepot_id=t0.id)
        AND EXISTS(SELECT 1 FROM #getdpt t1 INNER JOIN b_depot aa ON aa.id=t1.id WHERE a.depot_id=t1.id AND aa.d_type<79 AND aa.d_type<>7)
        GROUP BY m.id,a.depot_id,sub.clothing_id

        UNION ALL
        
        SELECT m.id as merchant_id,a.depot_id,sub.clothing_id,SUM(sub.nums) as nums
        FROM u_msell a (NOLOCK) 
        INNER JOIN u_msellsub sub (NOLOCK) ON a.id=sub.code
        INNER JOIN b_merchant m (NOLOCK) on a.merchant_id=m.id 
        WHERE
        (a.sure_date BETWEEN @begdate AND @enddate) 
        AND a.sure>0
        AND (a.selltype='订货' OR a.selltype='补货' OR a.selltype='铺货')
        AND EXISTS(SELECT 1 FROM #setdpt t0 WHERE a.setdepot_id=t0.id)
        AND EXISTS(SELECT 1 FROM #getdpt t1 INNER JOIN b_depot aa ON aa.id=t1.id WHERE a.depot_id=t1.id AND aa.d_type<>7)
        GROUP BY m.id,a.depot_id,sub.clothing_id
    )a
    GROUP BY a.merchant_id,a.depot_id,a.clothing_id
)k ON clo.id=k.clothing_id
WHERE 
EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id)
", p.Get("exec_temptable").Value));
            }
            // Step 4 writes the '3_' rows as the '1_' quantity minus the '2_' quantity, matched on
            // merchant, depot and clothing. It must run after steps 2 and 3.
            if (p.Get("exec_step").Value == "4,3未货")
            {
                // The FULL JOIN keeps keys that exist on only one side, and ISNULL takes the key
                // columns from whichever side exists. For example, 10 ordered and 4 shipped gives
                // 6, and 4 shipped with nothing ordered gives -4.
                sqlBuilder.Sql.AppendLine(string.Format(@"
--3_ 3未货
INSERT INTO {0}(itemname,merchant_id,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
SELECT
'3_',
ISNULL(a.merchant_id,b.merchant_id),
ISNULL(a.depot_id,b.depot_id),
ISNULL(a.clothing_id,b.clothing_id),
ISNULL(a.style_id,b.style_id),
ISNULL(a.color_id,b.color_id),
ISNULL(a.size_id,b.size_id),
ISNULL(a.sizeid,b.sizeid),
ISNULL(a.nums,0)-ISNULL(b.nums,0)
FROM 
(
    SELECT * FROM {0} WHERE itemname='1_'
) a 
FULL JOIN 
(
    SELECT * FROM {0} WHERE itemname='2_'
)b 
ON (a.merchant_id=b.merchant_id AND a.depot_id=b.depot_id AND a.clothing_id=b.clothing_id)
", p.Get("exec_temptable").Value));
            }

            // Step 5 writes the '4_' rows from view_b_stock, summing k_num per merchant, depot and
            // clothing item for depots with d_type below 2. It only runs when filter_attr5 is
            // "True".
            if (p.Get("exec_step").Value == "5,4总仓")
            {
                // This block filters only by #sty and ignores the depot and date filters. The
                // delete is limited to '4_', so zero rows of the other types are left unchanged.
                sqlBuilder.Sql.AppendLine(string.Format(@"
IF '{0}'='True'
BEGIN
    --4_ 4总仓
    INSERT INTO {1}(itemname,merchant_id,depot_id,clothing_id,style_id,color_id,size_id,sizeid,nums)
    SELECT 
    '4_',
    d.merchant_id,
    d.depot_id,
    clo.id,clo.style_id,clo.color_id,clo.size_id,clo.sizeid,
    ISNULL(d.nums,0)
    FROM
    b_clothing clo (NOLOCK)
    INNER JOIN 
    (
        SELECT m.id as merchant_id,a.depot_id,a.clothing_id,SUM(a.k_num) as nums
        FROM view_b_stock a 
        INNER JOIN b_depot dpt (NOLOCK) on dpt.id=a.depot_id
        INNER JOIN b_merchant m (NOLOCK) on dpt.merchant_id=m.id 
        WHERE EXISTS(SELECT 1 FROM b_depot t1 (NOLOCK) WHERE t1.d_type<2 AND a.depot_id=t1.id)
        GROUP BY m.id,a.depot_id,a.clothing_id
    )d ON clo.id=d.clothing_id
    WHERE 
    EXISTS(SELECT 1 FROM #sty t2 WHERE clo.style_id=t2.id)

    --清空ISNULL(nums,0)=0数据
    DELETE FROM {1} WHERE ISNULL(nums,0)=0 AND itemname='4_';
END
", (tylastday ?? "").Replace("'", "''"), p.Get("exec_temptable").Value));
            }

            // Step 6 turns the typed rows into a pivot table, with one column per type and size
            // pair plus one total column per type.
            if (p.Get("exec_step").Value == "6,组织数据")
            {
                // Zeros become NULL so that an empty pivot cell sums to NULL instead of 0.
                sqlBuilder.Sql.AppendLine(string.Format(@"
--nums为0设置为NULL
UPDATE a
SET a.nums=NULL
FROM {0} a
WHERE a.nums=0;

", p.Get("exec_temptable").Value));

                // Builds one SUM(CASE…) column for each itemname and sizeid pair present. For
                // example, '1_' with size S becomes the column [1_S]. On the first row @sql is
                // NULL, so ISNULL drops the leading comma. If there are no rows at all, @sql is
                // set to '' so the four total columns, [1_Z1nums] to [4_Z1nums], are appended
                // without a leading comma.
                sqlBuilder.Sql.Append(string.Format(@"
declare @sql varchar(max)
select @sql=isnull(@sql+','+CHAR(13),'')+
'sum(case when a.[itemname]='''+ltrim(a.[itemname])+''' and a.[sizeid]='''+LTRIM(a.[sizeid])+
''' then [nums] else NULL end) as '+QUOTENAME(a.[itemname]+a.[sizeid]) 
FROM {0} a GROUP BY a.[itemname],a.[sizeid]

IF @sql IS NULL
BEGIN
SELECT @sql=''
select @sql=@sql+CHAR(13)+'sum(case when [itemname]=''1_'' then [nums] else NULL end) as '+QUOTENAME('1_Z1nums') 
END
ELSE
BEGIN
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''1_'' then [nums] else NULL end) as '+QUOTENAME('1_Z1nums') 
END
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''2_'' then [nums] else NULL end) as '+QUOTENAME('2_Z1nums') 
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''3_'' then [nums] else NULL end) as '+QUOTENAME('3_Z1nums') 
select @sql=@sql+','+CHAR(13)+'sum(case when [itemname]=''4_'' then [nums] else NULL end) as '+QUOTENAME('4_Z1nums') 
", p.Get("exec_temptable").Value));

                // flag picks the grouping and the descriptive columns that are joined in. Any flag
                // value other than 1 to 5 appends no final SELECT, so @sql is built but never
                // executed.
                if (flag == 1)
                {
                    // For flag 1, the grouping is style, color and size, numbered by styleid,
                    // colorid and sizeid. The amount columns, quantity times j_price, are cast to
                    // DECIMAL(18,2), unlike the other flags.
                    sqlBuilder.Sql.Append(string.Format(@"
SELECT @sql='
SELECT a.*,
CAST(a.[1_Z1nums]*c.[j_price] AS DECIMAL(18,2)) as [1_Z2sums],
CAST(a.[2_Z1nums]*c.[j_price] AS DECIMAL(18,2)) as [2_Z2sums],
CAST(a.[3_Z1nums]*c.[j_price] AS DECIMAL(18,2)) as [3_Z2sums],
CAST(a.[4_Z1nums]*c.[j_price] AS DECIMAL(18,2)) as [4_Z2sums],
c.styleid,c.s_name as stylename,c.[st_pitch],c.[st_cloth],c.[j_price],
d.colorid,d.colorname,
e.sizeid,e.sizename,
ROW_NUMBER() OVER(ORDER BY c.styleid,d.colorid,e.sizeid)as xuhao
INTO @@temptable 
FROM(
    select [style_id],[color_id],[size_id],
    '+@sql+' 
    from {0} a
    group by [style_id],[color_id],[size_id]
) a 
INNER JOIN b_style c on a.style_id=c.id
INNER JOIN b_color d on a.color_id=d.id
INNER JOIN b_size e on a.size_id=e.id
'
EXEC(@sql)
", p.Get("exec_temptable").Value));
                }
                else if (flag == 2)
                {
                    // For flag 2, the grouping is style and color, numbered by styleid and then
                    // colorid.
                    sqlBuilder.Sql.Append(string.Format(@"
SELECT @sql='
SELECT a.*,
a.[1_Z1nums]*c.[j_price] as [1_Z2sums],
a.[2_Z1nums]*c.[j_price] as [2_Z2sums],
a.[3_Z1nums]*c.[j_price] as [3_Z2sums],
a.[4_Z1nums]*c.[j_price] as [4_Z2sums],
c.styleid,c.s_name as stylename,c.[st_pitch],c.[st_cloth],c.[j_price],
d.colorid,d.colorname,
ROW_NUMBER() OVER(ORDER BY c.styleid,d.colorid)as xuhao
INTO @@temptable 
FROM(
    select [style_id],[color_id],
    '+@sql+' 
    from {0} a
    group by [style_id],[color_id]
) a 
INNER JOIN b_style c on a.style_id=c.id
INNER JOIN b_color d on a.color_id=d.id
'
EXEC(@sql)
", p.Get("exec_temptable").Value));
                }
                else if (flag == 3)
                {
                    // For flag 3, the grouping is style only, numbered by styleid.
                    sqlBuilder.Sql.Append(string.Format(@"
SELECT @sql='
SELECT a.*,
a.[1_Z1nums]*c.[j_price] as [1_Z2sums],
a.[2_Z1nums]*c.[j_price] as [2_Z2sums],
a.[3_Z1nums]*c.[j_price] as [3_Z2sums],
a.[4_Z1nums]*c.[j_price] as [4_Z2sums],
c.styleid,c.s_name as stylename,c.[st_pitch],c.[st_cloth],c.[j_price],
ROW_NUMBER() OVER(ORDER BY c.styleid)as xuhao
INTO @@temptable 
FROM(
    select [style_id],
    '+@sql+' 
    from {0} a
    group by [style_id]
) a 
INNER JOIN b_style c on a.style_id=c.id
'
EXEC(@sql)
", p.Get("exec_temptable").Value));
                }
                else if (flag == 4)
                {
                    // For flag 4, the grouping is merchant, style and color, with merchant code
                    // and name added.
                    sqlBuilder.Sql.Append(string.Format(@"
SELECT @sql='
SELECT a.*,
a.[1_Z1nums]*c.[j_price] as [1_Z2sums],
a.[2_Z1nums]*c.[j_price] as [2_Z2sums],
a.[3_Z1nums]*c.[j_price] as [3_Z2sums],
a.[4_Z1nums]*c.[j_price] as [4_Z2sums],
b.merchantid,b.s_name as merchantname,
c.styleid,c.s_name as stylename,c.[st_pitch],c.[st_cloth],c.[j_price],
d.colorid,d.colorname,
ROW_NUMBER() OVER(ORDER BY b.merchantid,c.styleid,d.colorid)as xuhao
INTO @@temptable 
FROM(
    select [merchant_id],[style_id],[color_id],
    '+@sql+' 
    from {0} a
    group by [merchant_id],[style_id],[color_id] 
) a INNER JOIN b_merchant b on a.merchant_id=b.id
INNER JOIN b_style c on a.style_id=c.id
INNER JOIN b_color d on a.color_id=d.id
'
EXEC(@sql)
", p.Get("exec_temptable").Value));
                }
                else if (flag == 5)
                {
                    // For flag 5, the grouping is depot, style and color, with depot code and name
                    // added.
                    sqlBuilder.Sql.Append(string.Format(@"
SELECT @sql='
SELECT a.*,
a.[1_Z1nums]*c.[j_price] as [1_Z2sums],
a.[2_Z1nums]*c.[j_price] as [2_Z2sums],
a.[3_Z1nums]*c.[j_price] as [3_Z2sums],
a.[4_Z1nums]*c.[j_price] as [4_Z2sums],
b.depotid,b.s_name as depotname,
c.styleid,c.s_name as stylename,c.[st_pitch],c.[st_cloth],c.[j_price],
d.colorid,d.colorname,
ROW_NUMBER() OVER(ORDER BY b.depotid,c.styleid,d.colorid)as xuhao
INTO @@temptable 
FROM(
    select [depot_id],[style_id],[color_id],
    '+@sql+' 
    from {0} a
    group by [depot_id],[style_id],[color_id] 
) a INNER JOIN b_depot b on a.depot_id=b.id
INNER JOIN b_style c on a.style_id=c.id
INNER JOIN b_color d on a.color_id=d.id
'
EXEC(@sql)
", p.Get("exec_temptable").Value));
                }
            }
            // Only the first ten characters of each filter date are kept. The start is padded to
            // the first moment of that day and the end to its last moment, so BETWEEN covers whole
            // days. Ending at .996 rather than .999 stops a SQL Server datetime from rounding up
            // into the next day. A filter value shorter than ten characters makes Substring throw.
            sqlBuilder.Execute(new { begdate = p.Get("filter_begdate").Value.Substring(0, 10) + " 00:00:00.000", enddate = p.Get("filter_enddate").Value.Substring(0, 10) + " 23:59:59.996" });

            // After the pivot is built, any row whose four total columns are all NULL or zero is
            // removed.
            if (p.Get("exec_step").Value == "6,组织数据")
            {
                // This runs as a separate statement on db because it needs the pivoted table
                // created by the EXEC above.
                db.Execute(string.Format(@"
DELETE FROM {0} 
WHERE ISNULL([1_Z1nums],0)=0 
AND ISNULL([2_Z1nums],0)=0
AND ISNULL([3_Z1nums],0)=0
AND ISNULL([4_Z1nums],0)=0

", sqlBuilder.TableName), new { });
            }

            // For step 6, this is the table that holds the pivoted result.
            return sqlBuilder.TableName;   
        }
    }
}
