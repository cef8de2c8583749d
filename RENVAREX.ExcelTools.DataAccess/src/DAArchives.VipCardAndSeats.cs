/*
 * Imports spreadsheet rows into VIP card and user tables, depot seats, and the default and extra
 * seats kept per depot and style or per depot, style and color. Each seat import follows staged
 * steps. A Check method copies the staged Excel table into the session temp table #temp, flags bad
 * rows with states -1 and a reason text, and writes every row into the caller-named invalid_temp
 * table. Later methods read that table, keep rows whose states is not -1, and turn codes into
 * internal ids through b_depot, b_style, b_color and b_seat. For style and style-color links, a
 * header row (b_seatstyle or b_seatstylec) holds the default seat and quantity, and sub rows
 * (b_seatstylesub or b_seatstylecsub) hold extra seats, with the header id stored in code.
 */
using System.Linq;
using System.Text;
using Cloud.Public;

namespace RENVAREX.ExcelTools.DataAccess
{
    public partial class DAArchives
    {
        #region vip_cardvip&vip_user

        /// <summary>
        /// Inserts one row into vip_cardvip built from the fields of data; the same pattern fills
        /// vip_user in AddVipUserArchives.
        /// </summary>
        public void AddVipCardArchives(DbBase db, object data)
        {
            db.Insert("vip_cardvip", data);
        }

        public void AddVipUserArchives(DbBase db, object data)
        {
            db.Insert("vip_user", data);
        }

        /// <summary>
        /// Runs a statement built by the caller with an empty parameter object, so no @ parameters
        /// are bound and the text must carry its own values; InsertVipUserArchives works the same
        /// way.
        /// </summary>
        public void InsertVipCardArchives(DbBase db, string sqlstb)
        {
            db.Execute(sqlstb, new
            {

            });
        }

        public void InsertVipUserArchives(DbBase db, string sqlstb)
        {
            db.Execute(sqlstb, new
            {

            });
        }

        /// <summary>
        /// Links a card to a user by writing vipuser_id onto the card row whose id equals
        /// vipcad_id. A card id that matches no row updates nothing, and a link already on that
        /// card is replaced.
        /// </summary>
        public void BindVipUserCard(DbBase db, string vipcad_id, string vipuser_id)
        {
            db.Execute("UPDATE vip_cardvip SET vipuser_id=@vipuser_id WHERE id=@vipcad_id", new
            {
                vipuser_id = vipuser_id,
                vipcad_id = vipcad_id
            });
        }
        #endregion

        #region Seatarchives

        /// <summary>
        /// Validates staged seat rows. Each row starts at states 0 and is set to -1 by any check it
        /// fails. Later UPDATEs overwrite states_text, so a row that fails several checks shows the
        /// reason of the last one: a blank seat code in a depot that does not exist reads as the
        /// missing-depot reason.
        /// </summary>
        public void CheckSeatArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // Rows whose depot cell is NULL or empty are dropped before any check and never reach
            // invalid_temp. The blank-depot check can therefore catch only cells made of spaces,
            // tabs or line breaks: '  ' passes the filter, and REPLACE then reduces it to ''. A
            // seat code already found in b_seat under that depot fills isseatid and is rejected,
            // so this import adds new seats only. SELECT INTO creates invalid_temp, so that name
            // must not exist yet. The table holds valid and rejected rows together, with -1 rows
            // first.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(20)) AS states_text,
仓库编号 AS depotid,仓位编号 AS seatid,最大储存数量 AS maxnums,容积 AS cubnums,备注 AS comment
FROM " + temp_excel + @" a
WHERE ISNULL(a.仓库编号,'')!=''
) 
SELECT b.depotid AS isdepotid,c.seatid as isseatid,a.*
INTO #temp
FROM sub a
LEFT JOIN b_depot b on a.depotid=b.depotid
LEFT JOIN b_seat c ON c.depot_id=b.id AND a.seatid=c.seatid;

WITH sub AS
(
    SELECT depotid,seatid,COUNT(1) AS nums 
    FROM #temp
    GROUP BY depotid,seatid
)
UPDATE #temp SET states=-1,states_text='仓位编号重复'
FROM #temp a
INNER JOIN sub b ON a.depotid = b.depotid AND a.seatid = b.seatid 
WHERE b.nums>=2;

--校验仓库编号不能为空
UPDATE #temp SET states=-1,states_text='仓库编号不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验仓位编号是不能为空
UPDATE #temp SET states=-1,states_text='仓位编号不能为空' WHERE ISNULL(seatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(seatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验店铺是否存在
UPDATE #temp SET states=-1,states_text='仓库编号不存在' WHERE ISNULL(isdepotid,'')=''

--校验店铺是否存在
UPDATE #temp SET states=-1,states_text='仓位编号已存在' WHERE ISNULL(isseatid,'')!=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");

            // The whole script goes out as one batch, so the session-scoped #temp is still there
            // for every UPDATE and for the final SELECT INTO.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Returns validated seat rows with the depot's internal id added as depot_id. Rows with
        /// states -1 are skipped, and the inner join drops any row whose depot code has no b_depot
        /// match.
        /// </summary>
        public DbArray GetSeatArchives(DbBase db, string temp)
        {
            string sql = "SELECT b.id AS depot_id,a.* \r\n" +
            "FROM " + temp + " a \r\n" +
            "INNER JOIN dbo.b_depot b ON a.depotid=b.depotid\r\n" +
            "WHERE a.states!=-1";

            return db.Query(sql);
        }

        /// <summary>
        /// Inserts one row into b_seat from the fields of data.
        /// </summary>
        public void AddSeatArchives(DbBase db, object data)
        {
            db.Insert("b_seat", data);
        }
        #endregion

        #region SeatStyle(cover)

        /// <summary>
        /// Validates rows for cover mode, which changes the default seat and quantity of depot and
        /// style pairs that already have a b_seatstyle row. seatstyle_id comes from that row, and a
        /// row without one is rejected. A depot and style pair that appears twice marks both rows.
        /// The default seat code must exist in b_seat under the same depot. The blank check for the
        /// default seat is commented out, but a NULL default seat still fails the existence check
        /// because its join finds no match.
        /// </summary>
        public void CheckSeatStyleArchivesCoverDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
仓库编号 AS depotid,款式编号 AS styleid,默认仓位编号 AS defseatid,默认仓位数量 AS defseatnums
FROM " + temp_excel + @" a
WHERE ISNULL(a.仓库编号,'')!=''
) 
SELECT b.depotid AS isdepotid,c.styleid as isstyleid,d.seatid AS isdefseatid,e.id AS seatstyle_id,a.*
INTO #temp
FROM sub a
LEFT JOIN b_depot b on a.depotid=b.depotid
LEFT JOIN b_style c on a.styleid=c.styleid
LEFT JOIN b_seat d on a.defseatid=d.seatid AND d.depot_id=b.id
LEFT JOIN dbo.b_seatstyle e ON e.depot_id=b.id AND e.style_id=c.id;

WITH sub AS
(
    SELECT depotid,styleid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid
)
UPDATE #temp SET states=-1,states_text='仓库款式货位重复'
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid and a.depotid=b.depotid
WHERE b.nums>=2;

--校验仓库编号不能为空
UPDATE #temp SET states=-1,states_text='仓库编号不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验默认仓位编号不能为空
--UPDATE #temp SET states=-1,states_text='默认仓位编号不能为空' WHERE ISNULL(defseatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(defseatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验款式编号不能为空
UPDATE #temp SET states=-1,states_text='款式编号不能为空' WHERE ISNULL(styleid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text='仓库编号不存在' WHERE ISNULL(isdepotid,'')=''
--校验默认仓位编号是否存在
UPDATE #temp SET states=-1,states_text='在仓库下默认仓位不存在' WHERE ISNULL(isdefseatid,'')=''
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款式仓位为空' WHERE ISNULL(seatstyle_id,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");

            // Sent as one batch so that #temp stays available to every statement. As in the seat
            // check, the last failing UPDATE decides states_text.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Add mode: each row is one extra seat for a depot and style, plus that pair's default
        /// seat. A depot, style and seat already linked in b_seatstylesub is rejected. The
        /// self-join rejects every row of a depot and style whose rows name different default
        /// seats or quantities. For example, two rows for the same style with default seats A and B both fail,
        /// while two rows both naming A with the same quantity pass. Rows with a NULL default seat are not caught by this
        /// comparison.
        /// </summary>
        public void CheckSeatStyleArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            // The derived table f joins each b_seatstyle header to its sub rows and to each sub
            // seat's code, so matching can use the seat code from the file. Duplicates are counted
            // on depot, style and extra seat code. Style S in depot D may list seats A1 and A2,
            // but A1 twice marks both rows.
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
仓库编号 AS depotid,款式编号 AS styleid,默认仓位编号 AS defseatid,默认仓位数量 AS defseatnums,仓位编号 AS seatid,存放数量 AS seatnums
FROM " + temp_excel + @" a
WHERE ISNULL(a.仓库编号,'')!=''
) 
SELECT b.depotid AS isdepotid,c.styleid as isstyleid,d.seatid AS isdefseatid,e.seatid AS isseatid,f.id AS isstyleseatid,a.*
INTO #temp
FROM sub a
LEFT JOIN b_depot b on a.depotid=b.depotid
LEFT JOIN b_style c on a.styleid=c.styleid
LEFT JOIN b_seat d on a.defseatid=d.seatid AND d.depot_id=b.id
LEFT JOIN b_seat e on a.seatid=e.seatid AND e.depot_id=b.id
LEFT JOIN (
	SELECT c.seatid,a.* 
	FROM dbo.b_seatstyle a
	INNER JOIN dbo.b_seatstylesub b ON a.id=b.code
	INNER JOIN dbo.b_seat c ON b.seat_id=c.id
) f ON f.depot_id=b.id AND f.style_id = c.id AND f.seatid = e.seatid;

WITH sub AS
(
    SELECT depotid,styleid,seatid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid,seatid
)
UPDATE #temp SET states=-1,states_text='仓库款式货位重复'
FROM #temp a
INNER JOIN sub b ON a.styleid=b.styleid and a.depotid=b.depotid and a.seatid=b.seatid
WHERE b.nums>=2;

--校验仓库编号不能为空
UPDATE #temp SET states=-1,states_text='仓库编号不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验默认仓位编号不能为空
--UPDATE #temp SET states=-1,states_text='默认仓位编号不能为空' WHERE ISNULL(defseatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(defseatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验仓位编号是不能为空
UPDATE #temp SET states=-1,states_text='仓位编号不能为空' WHERE ISNULL(seatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(seatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验款式编号不能为空
UPDATE #temp SET states=-1,states_text='款式编号不能为空' WHERE ISNULL(styleid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text='仓库编号不存在' WHERE ISNULL(isdepotid,'')=''
--校验默认仓位编号是否存在
UPDATE #temp SET states=-1,states_text='（在仓库货位中）默认仓位编号不存在' WHERE ISNULL(isdefseatid,'')=''
--校验仓位编号是否存在
UPDATE #temp SET states=-1,states_text='（在仓库货位中）仓位编号不存在' WHERE ISNULL(isseatid,'')=''
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''

--校验仓位编号是否存在
UPDATE #temp SET states=-1,states_text='款式仓位已存在' WHERE ISNULL(isstyleseatid,'')!=''

--校验默认仓位设置错误
UPDATE a SET states=-1,states_text='默认仓位设置错误' 
FROM #temp a 
INNER JOIN #temp b ON b.depotid = a.depotid AND b.styleid = a.styleid AND (b.defseatid != a.defseatid OR b.defseatnums != a.defseatnums)

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");

            // One batch, as in the other checks, because #temp exists only in this session.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Builds two session-named tables from the validated rows. temp1 keeps one row per extra
        /// seat with internal ids. temp2 keeps one row per distinct depot, style, default seat and
        /// quantity, with a new id. Because the check rejects rows whose default seat or quantity
        /// differs within a depot and style, temp2 ends up with one row per depot and style.
        /// </summary>
        public void InsertSeatStyleArchives(DbBase db, string temp, string temp1, string temp2)
        {
            // The inner joins drop any row whose depot, style or default seat cannot be resolved.
            // The extra seat stays as its code in seatid and is resolved later in
            // GetSeatStyleSubArchives. temp1 and temp2 are created by SELECT INTO, so neither name
            // may exist beforehand.
            string sql = @"
SELECT b.id AS depot_id,c.id AS style_id,d.id AS defseat_id,a.defseatnums,a.seatid,a.seatnums
INTO " + temp1 + @"
FROM " + temp + @" a 
INNER JOIN dbo.b_depot b ON a.depotid=b.depotid
INNER JOIN dbo.b_style c ON a.styleid=c.styleid 
INNER JOIN dbo.b_seat d ON a.defseatid=d.seatid AND d.depot_id=b.id
WHERE a.states!=-1
ORDER BY depot_id,style_id

SELECT dbo.func_newid() AS id,* 
INTO " + temp2 + @"
FROM 
(
   SELECT DISTINCT depot_id,style_id,defseat_id,defseatnums FROM " + temp1 + @"
) AS b";
            db.Execute(sql);
        }

        /// <summary>
        /// Copies validated cover-mode rows into temp1 with depot, style and default seat ids, then
        /// returns them in the same batch. Rows marked -1 or with unresolved codes are dropped. The
        /// cover check marks every copy of a repeated depot and style pair, so each pair appears at
        /// most once.
        /// </summary>
        public DbArray GetSeatStyleCoverArchives(DbBase db, string temp, string temp1)
        {
            string sql = @"
SELECT b.id AS depot_id,c.id AS style_id,d.id AS defseat_id,a.defseatnums
INTO " + temp1 + @"
FROM " + temp + @" a 
INNER JOIN dbo.b_depot b ON a.depotid=b.depotid
INNER JOIN dbo.b_style c ON a.styleid=c.styleid 
INNER JOIN dbo.b_seat d ON a.defseatid=d.seatid AND d.depot_id=b.id
WHERE a.states!=-1
ORDER BY depot_id,style_id,a.defseatid

SELECT depot_id,style_id,defseat_id,defseatnums FROM " + temp1 ?? "";
            return db.Query(sql);
        }

        /// <summary>
        /// Reads the b_seatstyle header for one depot and style; where must supply depot_id and
        /// style_id for the two parameters.
        /// </summary>
        public DbObject GetSeatStyleArchives(DbBase db, object where)
        {
            return db.QueryItem("select * from b_seatstyle where depot_id=@depot_id and style_id=@style_id", where);
        }

        /// <summary>
        /// Removes one extra seat from a header. Per the joins in the check methods, code in
        /// b_seatstylesub holds the b_seatstyle id.
        /// </summary>
        public void DelStySeat(DbBase db, string id, string seat_id)
        {
            string delsql = "delete from b_seatstylesub where code=@id AND seat_id=@seat_id";
            db.Execute(delsql, new
            {
                id = id,
                seat_id = seat_id
            });
        }

        /// <summary>
        /// Removes every extra seat of the header with that id and leaves the b_seatstyle row in
        /// place.
        /// </summary>
        public void DelStySeatAll(DbBase db, string id)
        {
            string delsql = "delete from b_seatstylesub where code=@id";
            db.Execute(delsql, new
            {
                id = id
            });
        }

        /// <summary>
        /// Updates the b_seatstyle rows chosen by where with the fields in data.
        /// </summary>
        public void EditDefSeatStyleArchives(DbBase db, object data, object where)
        {
            db.Update("b_seatstyle", data, where);
        }

        /// <summary>
        /// Upserts headers from temp2, keyed on depot and style. An existing pair gets the new
        /// default seat and quantity; a new pair is inserted with an id from dbo.func_id(). MERGE
        /// fails when two source rows hit one target row, so this needs temp2 to hold one row per
        /// depot and style. It must run before GetSeatStyleSubArchives, whose inner join on
        /// b_seatstyle drops pairs that have no header yet.
        /// </summary>
        public bool AddSeatStyleArchives(DbBase db, string temp2)
        {
            return db.ExistsSql(@"
MERGE INTO b_seatstyle AS aa
USING (
	SELECT b.id,a.defseat_id,a.defseatnums,a.depot_id,a.style_id
    FROM " + temp2 + @" AS a
    LEFT JOIN b_seatstyle AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id
) AS bb ON aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id
WHEN MATCHED THEN UPDATE SET aa.defseat_id = bb.defseat_id,aa.defseatnums = bb.defseatnums
WHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,defseat_id,defseatnums) 
                      VALUES (dbo.func_id(),bb.depot_id,bb.style_id,bb.defseat_id,bb.defseatnums);");
        }

        /// <summary>
        /// Builds the sub rows to insert. temp2 is joined back to temp1 on depot and style to pick
        /// up each extra seat code and quantity. b_seatstyle supplies the header id as code, and
        /// b_seat under the same depot turns the seat code into seat_id. Depot D and style S with
        /// seats A1 and A2 in temp1 give two rows that share S's header id. DISTINCT merges
        /// identical rows, the outer select adds an id from dbo.func_newid(), and an extra seat
        /// code with no b_seat match in that depot drops the row.
        /// </summary>
        public DbArray GetSeatStyleSubArchives(DbBase db, string temp1, string temp2)
        {
            string sql = @"
SELECT dbo.func_newid() AS id ,* FROM 
(
    SELECT DISTINCT CASE ISNULL(c.id,'0') WHEN '0' THEN dbo.func_newid() ELSE c.id END AS code,d.id AS seat_id,a.seatnums,c.style_id
    FROM (
        SELECT a.depot_id,a.style_id,a.id AS code,seatid,seatnums
        FROM " + temp2 + @" a
        INNER JOIN " + temp1 + @" b ON a.depot_id=b.depot_id AND a.style_id = b.style_id
    ) a
    INNER JOIN b_seatstyle c ON a.depot_id=c.depot_id AND a.style_id = c.style_id
    INNER JOIN dbo.b_seat d ON d.depot_id = a.depot_id AND d.seatid=a.seatid
) a";
            return db.Query(sql);
        }

        /// <summary>
        /// Inserts one row into b_seatstylesub from the fields of data.
        /// </summary>
        public void AddSeatStyleSubArchives(DbBase db, object data)
        {
            db.Insert("b_seatstylesub", data);
        }

        /// <summary>
        /// True when b_seatstylesub already holds this header id and seat id pair. This method
        /// takes a DbFactory, not a DbBase.
        /// </summary>
        public bool ExistsSeatStyleSubArchives(DbFactory db, string code, string seat_id)
        {
            string sql = @"select * from b_seatstylesub where code = @code and seat_id = @seat_id;";
            return db.ExistsSql(sql, new
            {
                code = code,
                seat_id = seat_id
            });
        }
        #endregion

        #region SeatStyleColor,SeatStyleColor(cover)
        /// <summary>
        /// Cover-mode check for style and color headers. It follows the style cover check with
        /// color added to the key. A row needs an existing b_seatstylec row for its depot, style
        /// and color, and a depot, style and color repeated in the file marks every copy. The color
        /// code must exist in b_color, matched on the code alone and not per depot.
        /// </summary>
        public void CheckSeatStyleColorArchivesCoverDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"
IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS int) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
    仓库编号 AS depotid,款式编号 AS styleid,颜色编号 AS colorid,默认仓位编号 AS defseatid,默认仓位数量 AS defseatnums
    FROM " + temp_excel + @" a
    WHERE ISNULL(a.仓库编号,'')!=''
) 
SELECT b.depotid AS isdepotid,c.styleid AS isstyleid,d.colorid AS iscolorid,e.seatid AS isdefseatid,f.id AS seatstyle_id,a.*
INTO #temp
FROM sub AS a
LEFT JOIN b_depot AS b ON a.depotid = b.depotid
LEFT JOIN b_style AS c ON a.styleid = c.styleid
LEFT JOIN b_color AS d ON a.colorid = d.colorid
LEFT JOIN b_seat AS e ON a.defseatid = e.seatid AND b.id = e.depot_id
LEFT JOIN dbo.b_seatstylec AS f ON f.depot_id = b.id AND f.style_id = c.id AND f.color_id = d.id;

WITH sub AS
(
    SELECT depotid,styleid,colorid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid,colorid
)
UPDATE #temp SET states = -1,states_text = '仓库款色货位重复'
FROM #temp a
INNER JOIN sub b ON a.depotid = b.depotid AND a.styleid = b.styleid AND a.colorid = b.colorid
WHERE b.nums >= 2;

--校验仓库编号不能为空
UPDATE #temp SET states=-1,states_text='仓库编号不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验默认仓位编号不能为空
--UPDATE #temp SET states=-1,states_text='默认仓位编号不能为空' WHERE ISNULL(defseatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(defseatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验款式编号不能为空
UPDATE #temp SET states=-1,states_text='款式编号不能为空' WHERE ISNULL(styleid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验颜色编号不能为空
UPDATE #temp SET states=-1,states_text='颜色编号不能为空' WHERE ISNULL(colorid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text='仓库编号不存在' WHERE ISNULL(isdepotid,'')=''
--校验默认仓位编号是否存在
UPDATE #temp SET states=-1,states_text='在仓库下默认仓位不存在' WHERE ISNULL(isdefseatid,'')=''
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''
--校验颜色编号是否存在
UPDATE #temp SET states=-1,states_text='颜色编号不存在' WHERE ISNULL(iscolorid,'')=''

--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款色仓位为空' WHERE ISNULL(seatstyle_id,'')=''

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");

            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Removes one extra seat of a b_seatstylec header from b_seatstylecsub; id is the header
        /// id stored in code.
        /// </summary>
        public void DelSeatStyleColor(DbBase db, string id, string seat_id)
        {
            string sql = "DELETE FROM b_seatstylecsub WHERE code = @id AND seat_id = @seat_id";

            db.Execute(sql, new
            {
                id = id,
                seat_id = seat_id
            });
        }

        /// <summary>
        /// Removes all extra seats of that color header and leaves the b_seatstylec row in place.
        /// </summary>
        public void DelSeatStyleColorAll(DbBase db, string id)
        {
            string sql = "delete from b_seatstylecsub where code = @id";

            db.Execute(sql, new
            {
                id = id
            });
        }

        /// <summary>
        /// Add mode for style and color: each row names an extra seat plus the default seat for its
        /// depot, style and color. Duplicates are counted on depot, style, color and extra seat
        /// code, and a row whose extra seat is already linked through b_seatstylecsub is rejected.
        /// The final self-join rejects every row of a depot, style and color whose rows disagree on
        /// default seat or quantity. A NULL default seat is not caught by != there, but the
        /// existence check still rejects it.
        /// </summary>
        public void CheckSeatStyleColorArchivesDataValid(DbBase db, string invalid_temp, string temp_excel)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine(@"IF OBJECT_ID('tempdb..#temp')<>0 DROP TABLE #temp;
WITH sub AS 
(
    SELECT CAST('0' AS INT) AS states,CAST('可导入' AS VARCHAR(50)) AS states_text,
           仓库编号 AS depotid,款式编号 AS styleid,颜色编号 AS colorid,默认仓位编号 AS defseatid,
           默认仓位数量 AS defseatnums,仓位编号 AS seatid,存放数量 AS seatnums
    FROM " + temp_excel + @" AS a
    WHERE ISNULL(a.仓库编号,'') != ''
) 
SELECT b.depotid AS isdepotid,c.styleid AS isstyleid,d.colorid AS iscolorid,e.seatid AS isdefseatid,f.seatid AS isseatid,g.id AS isstyleseatid,a.*
INTO #temp
FROM sub AS a
LEFT JOIN b_depot AS b ON a.depotid = b.depotid
LEFT JOIN b_style AS c ON a.styleid = c.styleid
LEFT JOIN b_color AS d ON a.colorid = d.colorid
LEFT JOIN b_seat AS e ON a.defseatid = e.seatid AND e.depot_id = b.id
LEFT JOIN b_seat AS f ON a.seatid = f.seatid AND f.depot_id = b.id
LEFT JOIN (
	SELECT c.seatid,a.* 
	FROM dbo.b_seatstylec a
	INNER JOIN dbo.b_seatstylecsub b ON a.id=b.code
	INNER JOIN dbo.b_seat c ON b.seat_id=c.id
) AS g ON g.depot_id=b.id AND g.seatid = f.seatid AND g.style_id = c.id AND g.color_id = d.id;

WITH sub AS
(
    SELECT depotid,styleid,colorid,seatid,COUNT(1) AS nums
    FROM #temp
    GROUP BY depotid,styleid,colorid,seatid
)
UPDATE #temp SET states = -1,states_text = '仓库款色货位重复'
FROM #temp AS a
INNER JOIN sub AS b ON a.styleid = b.styleid AND a.depotid = b.depotid AND a.colorid = b.colorid AND a.seatid = b.seatid
WHERE b.nums >= 2;

--校验仓库编号不能为空
UPDATE #temp SET states=-1,states_text='仓库编号不能为空' WHERE ISNULL(depotid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(depotid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验默认仓位编号不能为空
--UPDATE #temp SET states=-1,states_text='默认仓位编号不能为空' WHERE ISNULL(defseatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(defseatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验仓位编号是不能为空
UPDATE #temp SET states=-1,states_text='仓位编号不能为空' WHERE ISNULL(seatid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(seatid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验款式编号不能为空
UPDATE #temp SET states=-1,states_text='款式编号不能为空' WHERE ISNULL(styleid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(styleid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';
--校验颜色编号不能为空
UPDATE #temp SET states=-1,states_text='颜色编号不能为空' WHERE ISNULL(colorid,'')='' OR REPLACE(REPLACE(REPLACE(REPLACE(colorid,CHAR(13),''),CHAR(10),''),CHAR(9),''),' ','')='';

--校验仓库编号是否存在
UPDATE #temp SET states=-1,states_text='仓库编号不存在' WHERE ISNULL(isdepotid,'')=''
--校验默认仓位编号是否存在
UPDATE #temp SET states=-1,states_text='（在仓库货位中）默认仓位编号不存在' WHERE ISNULL(isdefseatid,'')=''
--校验仓位编号是否存在
UPDATE #temp SET states=-1,states_text='（在仓库货位中）仓位编号不存在' WHERE ISNULL(isseatid,'')=''
--校验款式编号是否存在
UPDATE #temp SET states=-1,states_text='款式编号不存在' WHERE ISNULL(isstyleid,'')=''
--校验颜色编号是否存在
UPDATE #temp SET states=-1,states_text='颜色编号不存在' WHERE ISNULL(iscolorid,'')=''

--校验仓位编号是否存在
UPDATE #temp SET states=-1,states_text='款色仓位已存在' WHERE ISNULL(isstyleseatid,'')!=''
--校验默认仓位设置错误
UPDATE a SET states=-1,states_text='默认仓位设置错误' FROM #temp a INNER JOIN #temp b ON b.depotid = a.depotid AND b.styleid = a.styleid AND b.colorid = a.colorid AND (b.defseatid != a.defseatid OR b.defseatnums != a.defseatnums)

SELECT * 
INTO " + invalid_temp + @"
FROM #temp
order by states");

            // One batch so that the session-scoped #temp exists for all statements.
            db.Execute(sb.ToString());
        }

        /// <summary>
        /// Turns depot, style, color and default seat codes into ids in temp1 for cover mode and
        /// returns those rows; rows with states -1 or unresolved codes are dropped.
        /// </summary>
        public DbArray GetSeatStyleColorCoverArchives(DbBase db, string temp, string temp1)
        {
            string sql = @"
SELECT b.id AS depot_id,c.id AS style_id,d.id AS color_id,e.id AS defseat_id,a.defseatnums
INTO " + temp1 + @"
FROM " + temp + @" AS a 
INNER JOIN dbo.b_depot AS b ON a.depotid = b.depotid
INNER JOIN dbo.b_style AS c ON a.styleid = c.styleid 
INNER JOIN dbo.b_color AS d ON a.colorid = d.colorid 
INNER JOIN dbo.b_seat AS e ON a.defseatid = e.seatid AND b.id = e.depot_id
WHERE a.states != -1
ORDER BY depot_id,style_id,color_id

SELECT depot_id,style_id,color_id,defseat_id,defseatnums FROM " + temp1 ?? "";
            return db.Query(sql);
        }

        /// <summary>
        /// Reads one b_seatstylec header; where must supply depot_id, style_id and color_id.
        /// </summary>
        public DbObject GetSeatStyleColorArchives(DbBase db, object where)
        {
            return db.QueryItem("SELECT * FROM b_seatstylec WHERE depot_id = @depot_id AND style_id = @style_id AND color_id = @color_id", where);
        }

        /// <summary>
        /// True when the color header whose id is code already lists seat_id in b_seatstylecsub.
        /// </summary>
        public bool ExistsSeatStyleColorSubArchives(DbFactory db, string code, string seat_id)
        {
            string sql = @"SELECT * FROM b_seatstylecsub WHERE code = @code AND seat_id = @seat_id;";
            return db.ExistsSql(sql, new
            {
                code = code,
                seat_id = seat_id
            });
        }

        public void AddSeatStyleColorSubArchives(DbBase db, object data)
        {
            db.Insert("b_seatstylecsub", data);
        }


        /// <summary>
        /// Updates the b_seatstylec rows chosen by where with the fields in data.
        /// </summary>
        public void EditDefSeatStyleColorArchives(DbBase db, object data, object where)
        {
            db.Update("b_seatstylec", data, where);
        }

        /// <summary>
        /// Builds temp1 with one row per valid extra seat. It then builds temp2 with one row per
        /// distinct depot, style, color, default seat and quantity, each with an id from
        /// dbo.func_newid(). The add-mode check rejects disagreeing rows, so temp2 ends up with one
        /// row per depot, style and color. The result is whatever db.Query yields for the batch.
        /// </summary>
        public DbArray InsertSeatStyleColorArchives(DbBase db, string temp, string temp1, string temp2)
        {
            string sql = @"
SELECT b.id AS depot_id,c.id AS style_id,d.id AS color_id,e.id AS defseat_id,a.defseatnums,a.seatid,a.seatnums
INTO " + temp1 + @"
FROM " + temp + @" AS a 
INNER JOIN dbo.b_depot AS b ON a.depotid = b.depotid
INNER JOIN dbo.b_style AS c ON a.styleid = c.styleid 
INNER JOIN dbo.b_color AS d ON a.colorid = d.colorid 
INNER JOIN dbo.b_seat AS e ON a.defseatid = e.seatid AND b.id = e.depot_id
WHERE a.states!=-1
ORDER BY depot_id,style_id,color_id

SELECT dbo.func_newid() AS id,* 
INTO " + temp2 + @"
FROM 
(
   SELECT DISTINCT depot_id,style_id,color_id,defseat_id,defseatnums FROM " + temp1 + @"
) AS b";
            return db.Query(sql);
        }

        /// <summary>
        /// Upserts b_seatstylec from temp2, keyed on depot, style and color. Matches get the new
        /// default seat and quantity, and new keys get an id from dbo.func_id(). As in the style
        /// version, temp2 must hold no duplicate keys, because MERGE cannot update one target row
        /// twice.
        /// </summary>
        public void AddSeatStyleColorArchives(DbBase db, string temp2)
        {
            db.Execute(@"MERGE INTO b_seatstylec AS aa
USING (
	SELECT b.id,a.defseat_id,a.defseatnums,a.depot_id,a.style_id,a.color_id
    FROM " + temp2 + @" AS a
    LEFT JOIN b_seatstylec AS b ON a.depot_id = b.depot_id AND a.style_id = b.style_id AND a.color_id = b.color_id
) AS bb ON aa.depot_id = bb.depot_id AND aa.style_id = bb.style_id AND aa.color_id = bb.color_id
WHEN MATCHED THEN UPDATE SET aa.defseat_id = bb.defseat_id,aa.defseatnums = bb.defseatnums
WHEN NOT MATCHED THEN INSERT(id,depot_id,style_id,color_id,defseat_id,defseatnums) 
                      VALUES (dbo.func_id(),bb.depot_id,bb.style_id,bb.color_id,bb.defseat_id,bb.defseatnums);");
        }

        #endregion
    }
}
