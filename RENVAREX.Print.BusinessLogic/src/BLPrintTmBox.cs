/*
 * Exposes print endpoints that each take the request's "id" text, have a DAPrintTmBox method work
 * against temporary table names, and hand those names back as JSON. Every endpoint runs the same
 * steps in the same order. It opens a DbBase from self and derives table names by appending
 * suffixes to self.GetTempTable. It then reads the byViewcost and byViewpirce flags and calls one
 * data-access method inside the using block. Finally it serializes a DbObject that maps fixed keys
 * to the names. The class declares no fields, so no state is shared between calls. Only
 * SellTmboxDiffTable and GetPrintXjTenSizeTable2 depart from this shape, in their input and
 * arguments.
 */
using RENVAREX.Print.DataAccess;
using Cloud.Public;
using Cloud.Public.Entity;

namespace RENVAREX.Print.BusinessLogic
{
    /// <summary>
    /// The attribute on the class takes a single label argument, while each method below carries
    /// its own ApiAttr with a dotted key first and a label second. The methods take no parameters.
    /// All input comes through self and GetCompany, members inherited from PrintPublic or its
    /// bases, so each call depends only on the current request and permissions.
    /// </summary>
    [
      ApiAttr("打印装箱单")
]
    public class BLPrintTmBox : PrintPublic
    {


        #region GetPrintPlanSevenSizeTable 打印装箱(七尺码)


        /// <summary>
        /// Key tmbox.seven.get routes here, and the call goes to
        /// DAPrintTmBox.GetPrintTmBoxSevenSizeTable. The returned CloudDataEntity carries no rows.
        /// Its Data is JSON that only names the two tables passed to the data-access call.
        /// </summary>
        [
          ApiAttr("business.print.tmbox.seven.get", "打印装箱单(七尺码)")]
public CloudDataEntity GetPrintPlanSevenSizeTable()
        {
            // Declared outside the using block so it is still in scope for the return after the
            // connection has been disposed. If any step inside throws, the exception leaves the
            // method and this object is never returned.
            CloudDataEntity result = new CloudDataEntity();

                // The DbBase is disposed at the closing brace whether the block finishes or
                // throws. The data-access call and anything else that needs the connection must
                // therefore stay inside; moving the DAPrintTmBox call below the block would pass
                // it a disposed object.
                using (DbBase db = this.self.GetDbBase())
                {
                    // The raw "id" text goes to the data-access method exactly as received, with
                    // no split, trim or emptiness check here. An empty value reaches it as an
                    // empty string.
                    string Tmboxids = this.self.Get("id").Value;
                    // Both names start with the GetTempTable value and end in M or S, so with a
                    // base of T1 they are T1M and T1S. The JSON below reuses these same variables,
                    // which keeps the names in the response equal to the names the data-access
                    // method was given.
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    
                    // Both flags come from the current menu permissions and are only forwarded.
                    // This method hides nothing itself, so what changes when a flag is false is
                    // decided inside DAPrintTmBox.
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                DAPrintTmBox da = new DAPrintTmBox();
                // Argument order is connection, main name, sub name, ids, company, cost flag,
                // price flag. Swapping the two names would leave main_table in the JSON pointing
                // at the name passed in the data-access method's second name slot.
                da.GetPrintTmBoxSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, GetCompany(), viewcost, viewprice);

                    // Only two keys are written, main_table and sub_table, each mapped to a table
                    // name string.
                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    // ModelToJson turns the two-entry DbObject into the text stored in Data;
                    // nothing else is placed on the result.
                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintPlanTenSizeTable 打印装箱 (十尺码)

        /// <summary>
        /// Same flow as the seven-size endpoint, routed by the tmbox.ten.get key to
        /// GetPrintTmBoxTenSizeTable. The only other change is that GetCompany is called as
        /// this.GetCompany. That resolves to the same inherited member as the unqualified call in
        /// the previous method.
        /// </summary>
        [
          ApiAttr("business.print.tmbox.ten.get", "打印装箱单(十尺码)")]
public CloudDataEntity GetPrintPlanTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    
                DAPrintTmBox da = new DAPrintTmBox();
                // Runs inside the using block before the DbObject is built. If it throws, no JSON
                // is produced and the connection is still disposed on the way out.
                da.GetPrintTmBoxTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintTmBoxTenSizeOrderStyleTable 打印装箱(十尺码)按款式排序

        /// <summary>
        /// Calls GetPrintTmBoxTenSizeOrderStyleTable under the tmbox.tenorderstyle.get key.
        /// Everything else matches the ten-size endpoint line for line, so any ordering of rows
        /// comes from the data-access method; nothing in this method sorts.
        /// </summary>
        [
          ApiAttr("business.print.tmbox.tenorderstyle.get", "打印装箱单(十尺码)按款式排序")]
public CloudDataEntity GetPrintTmBoxTenSizeOrderStyleTable()
        {
            CloudDataEntity result = new CloudDataEntity();
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                
                DAPrintTmBox da = new DAPrintTmBox();
                da.GetPrintTmBoxTenSizeOrderStyleTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintTmBoxTenFiveSizeTable 打印装箱 (十五尺码)

        /// <summary>
        /// Routes tmbox.tenfive.get to GetPrintTmBoxTenFiveSizeTable. In most endpoints of this
        /// class the key suffix seven, ten, tenfive or onediom lines up with Seven, Ten, TenFive or
        /// OneDiom in the data-access method's name. Matching the two is a quick check that an
        /// endpoint calls the right method.
        /// </summary>
        [
          ApiAttr("business.print.tmbox.tenfive.get", "打印捡货装箱单(十五尺码)")]
public CloudDataEntity GetPrintTmBoxTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                DAPrintTmBox da = new DAPrintTmBox();
                da.GetPrintTmBoxTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);


                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintTmBoxTenFiveRisesTenFiveSizeTable 打印装箱 (多抬头十五尺码)

        /// <summary>
        /// One of two endpoints that create three table names instead of two. It calls
        /// GetPrintTmBoxTenFiveRisesTenFiveSizeTable and returns all three names, adding sub_table2
        /// to the JSON.
        /// </summary>
        [
          ApiAttr("business.print.tmbox.tenfive.risesget", "打印装箱单(多抬头十五尺码)")]
public CloudDataEntity GetPrintTmBoxTenFiveRisesTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    // The third name ends in G, so with base T1 the set is T1M, T1S and T1G.
                    string TableNameG = this.self.GetTempTable + "G";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                
                DAPrintTmBox da = new DAPrintTmBox();
                // This data-access method takes the G name before the S name, the reverse of the
                // order they are added to the JSON below. Keeping each variable in its own slot
                // keeps sub_table matched to S and sub_table2 to G. Passing them in JSON order
                // would swap what the two keys refer to.
                da.GetPrintTmBoxTenFiveRisesTenFiveSizeTable(db, TableNameM, TableNameG, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);


                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);
                    // sub_table2 is written only here and in GetPrintPickMergeTenFiveSizeTable;
                    // the JSON of every other endpoint lacks that key.
                    obj.Add("sub_table2", TableNameG);

                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintSelljhTenSizeTable 打印装箱(十尺码)

        /// <summary>
        /// Routes selljh.tmbox.ten.get to GetPrintSelljhTenSizeTable with the usual M and S pair.
        /// Its key sits under the selljh prefix rather than tmbox, so it is a separate route from
        /// GetPrintPlanTenSizeTable even though both call ten-size methods.
        /// </summary>
        [
          ApiAttr("business.print.selljh.tmbox.ten.get", "合并捡货打印装箱单(十五)")]
public CloudDataEntity GetPrintSelljhTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();                
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    

                    

                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;
                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintSelljhTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);

                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintPickMergeTenFiveSizeTable 打印合并捡货装箱 (十五尺码)

        /// <summary>
        /// Second three-table endpoint, reached by the selljh.tmbox.tenfive.risesget key, calling
        /// GetPrintselljhTmBoxTenFiveRisesTenFiveSizeTable. It builds the G name the same way as
        /// the earlier three-table endpoint and also passes it ahead of the S name.
        /// </summary>
        [
          ApiAttr("business.print.selljh.tmbox.tenfive.risesget", "合并捡货打印装箱单(十五)")]
public CloudDataEntity GetPrintPickMergeTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();
                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    string TableNameG = this.self.GetTempTable + "G";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintselljhTmBoxTenFiveRisesTenFiveSizeTable(db, TableNameM, TableNameG, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);
                    obj.Add("sub_table2", TableNameG);
                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutindentSetSevenSizeTable 打印退货发货装箱(七尺码)

        /// <summary>
        /// Opens the tftmbox group, whose seven, ten and tenfive keys each call the
        /// GetPrintOutindentSet method of matching size. The group has no onediom variant, unlike
        /// the rktmbox, tctmbox and pdtmbox groups.
        /// </summary>
        [
          ApiAttr("business.print.tftmbox.seven.get", "打印退货发货装箱单(七尺码)")]
public CloudDataEntity GetPrintOutindentSetSevenSizeTable()
        {
            // Every path through the method either sets Data before the return or throws, so the
            // result is never handed back with Data unassigned.
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    // GetCompany is called afresh on each request, and this class keeps no copy of
                    // its value.
                    da.GetPrintOutindentSetSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutindentSetTenSizeTable 打印退货发货装箱(十尺码)

        /// <summary>
        /// Ten-size member of the tftmbox group, calling GetPrintOutindentSetTenSizeTable with the
        /// standard two names and returning them under main_table and sub_table.
        /// </summary>
        [
          ApiAttr("business.print.tftmbox.ten.get", "打印退货发货装箱单(十尺码)")]
public CloudDataEntity GetPrintOutindentSetTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutindentSetTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutindentSetTenFiveSizeTable 打印退货发货装箱(十五尺码)

        /// <summary>
        /// Tenfive member of the tftmbox group, calling GetPrintOutindentSetTenFiveSizeTable, with
        /// the same two-table result as its siblings.
        /// </summary>
        [
          ApiAttr("business.print.tftmbox.tenfive.get", "打印退货发货装箱单(十五尺码)")]
public CloudDataEntity GetPrintOutindentSetTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    // Despite the plural in the variable name, the value is not parsed into a list
                    // here. Compare SellTmboxDiffTable, which parses its id as a JSON array.
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutindentSetTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintIndepotSevenSizeTable 打印商品入库装箱单(七尺码)

        /// <summary>
        /// Opens the rktmbox group, four endpoints that call the GetPrintIndepot methods in seven,
        /// ten, tenfive and onediom form. This one calls GetCompany without the this qualifier, the
        /// same inherited member the rest of the group reaches with it.
        /// </summary>
        [
          ApiAttr("business.print.rktmbox.seven.get", "打印商品入库装箱单(七尺码)")]
public CloudDataEntity GetPrintIndepotSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    // Permission flags are read only after the connection is opened, so a failure
                    // in GetDbBase ends the request before any permission is consulted.
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintIndepotSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintIndepotTenSizeTable 打印商品入库装箱单(十尺码)

        /// <summary>
        /// Ten-size rktmbox endpoint, calling GetPrintIndepotTenSizeTable and returning the two
        /// names unchanged.
        /// </summary>
        [
          ApiAttr("business.print.rktmbox.ten.get", "打印商品入库装箱单(十尺码)")]
public CloudDataEntity GetPrintIndepotTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintIndepotTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintIndepotTenFiveSizeTable 打印商品入库装箱单(十五尺码)

        /// <summary>
        /// Tenfive rktmbox endpoint, calling GetPrintIndepotTenFiveSizeTable with the usual
        /// arguments.
        /// </summary>
        [
          ApiAttr("business.print.rktmbox.tenfive.get", "打印商品入库装箱单(十五尺码)")]
public CloudDataEntity GetPrintIndepotTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintIndepotTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintIndepotOneDiomTable 打印商品入库装箱单(一维格式)

        /// <summary>
        /// Onediom rktmbox endpoint. It uses the same two table names and JSON keys as the
        /// size-based variants, so any difference in layout lies entirely inside
        /// GetPrintIndepotOneDiomTable; nothing here varies with the format.
        /// </summary>
        [
          ApiAttr("business.print.rktmbox.onediom.get", "打印商品入库装箱单一维格式")]
public CloudDataEntity GetPrintIndepotOneDiomTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                     
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintIndepotOneDiomTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    // As in every endpoint, Data is assigned before the block closes, so the
                    // DbBase is disposed only after the JSON has been stored.
                    result.Data = JsonHelper.ModelToJson(obj);
                }
            return result;
        }
        #endregion

        #region GetPrintOutDepotSevenSizeTable 打印次品退厂装箱单(七尺码)

        /// <summary>
        /// Opens the tctmbox group, whose seven, ten, tenfive and onediom keys call the
        /// GetPrintOutDepot methods of the same form. Like the other groups, it forwards the id
        /// text untouched and returns two table names.
        /// </summary>
        [
          ApiAttr("business.print.tctmbox.seven.get", "打印次品退厂装箱单(七尺码)")]
public CloudDataEntity GetPrintOutDepotSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutDepotSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutDepotTenSizeTable 打印次品退厂装箱单(十尺码)

        /// <summary>
        /// Ten-size tctmbox endpoint, calling GetPrintOutDepotTenSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.tctmbox.ten.get", "打印次品退厂装箱单(十尺码)")]
public CloudDataEntity GetPrintOutDepotTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutDepotTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutDepotTenFiveSizeTable 打印次品退厂装箱单(十五尺码)

        /// <summary>
        /// Tenfive tctmbox endpoint, calling GetPrintOutDepotTenFiveSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.tctmbox.tenfive.get", "打印次品退厂装箱单(十五尺码)")]
public CloudDataEntity GetPrintOutDepotTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutDepotTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintOutDepotOneDiomTable 打印次品退厂装箱单(一维格式)

        /// <summary>
        /// Onediom tctmbox endpoint, calling GetPrintOutDepotOneDiomTable; its result has the same
        /// two keys as the size-based ones.
        /// </summary>
        [
          ApiAttr("business.print.tctmbox.onediom.get", "打印次品退厂装箱单一维格式")]
public CloudDataEntity GetPrintOutDepotOneDiomTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintOutDepotOneDiomTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMoveSevenSizeTable 打印调拨发货装箱(七尺码)

        /// <summary>
        /// Opens the dftmbox group of three endpoints, each calling a GetPrintMove method of
        /// matching size with the usual two-table result and no onediom variant.
        /// </summary>
        [
          ApiAttr("business.print.dftmbox.seven.get", "打印调拨发货装箱单(七尺码)")]
public CloudDataEntity GetPrintMoveSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMoveSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMoveTenSizeTable 打印调拨发货装箱(十尺码)

        /// <summary>
        /// Ten-size dftmbox endpoint, calling GetPrintMoveTenSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.dftmbox.ten.get", "打印调拨发货装箱单(十尺码)")]
public CloudDataEntity GetPrintMoveTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMoveTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMoveTenFiveSizeTable 打印调拨发货装箱(十五尺码)

        /// <summary>
        /// Tenfive dftmbox endpoint, calling GetPrintMoveTenFiveSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.dftmbox.tenfive.get", "打印调拨发货装箱单(十五尺码)")]
public CloudDataEntity GetPrintMoveTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMoveTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMSellSevenSizeTable 打印跨区调拨发货装箱(七尺码)

        /// <summary>
        /// Opens the kftmbox group, three endpoints calling the GetPrintMSell methods in seven, ten
        /// and tenfive form.
        /// </summary>
        [
          ApiAttr("business.print.kftmbox.seven.get", "打印跨区调拨发货装箱单(七尺码)")]
public CloudDataEntity GetPrintMSellSevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMSellSevenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMSellTenSizeTable 打印跨区调拨发货装箱(十尺码)

        /// <summary>
        /// Ten-size kftmbox endpoint, calling GetPrintMSellTenSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.kftmbox.ten.get", "打印跨区调拨发货装箱单(十尺码)")]
public CloudDataEntity GetPrintMSellTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMSellTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintMSellTenFiveSizeTable 打印跨区调拨发货装箱(十五尺码)

        /// <summary>
        /// Tenfive kftmbox endpoint, calling GetPrintMSellTenFiveSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.kftmbox.tenfive.get", "打印跨区调拨发货装箱单(十五尺码)")]
public CloudDataEntity GetPrintMSellTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintMSellTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintInventorySevenSizeTable 打印仓库盘点装箱(七尺码)

        /// <summary>
        /// Opens the pdtmbox group, four endpoints calling the GetPrintInventory methods, including
        /// a onediom variant.
        /// </summary>
        [
          ApiAttr("business.print.pdtmbox.seven.get", "打印仓库盘点装箱单(七尺码)")]
public CloudDataEntity GetPrintInventorySevenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";

                    // Only these two flags are read from GetMenuPower anywhere in this class; no
                    // other permission is consulted.
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintInventorySevenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintInventoryTenSizeTable 打印仓库盘点装箱(十尺码)

        /// <summary>
        /// Ten-size pdtmbox endpoint, calling GetPrintInventoryTenSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.pdtmbox.ten.get", "打印仓库盘点装箱单(十尺码)")]
public CloudDataEntity GetPrintInventoryTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintInventoryTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintInventoryTenFiveSizeTable 打印仓库盘点装箱(十五尺码)

        /// <summary>
        /// Tenfive pdtmbox endpoint, calling GetPrintInventoryTenFiveSizeTable.
        /// </summary>
        [
          ApiAttr("business.print.pdtmbox.tenfive.get", "打印仓库盘点装箱单(十五尺码)")]
public CloudDataEntity GetPrintInventoryTenFiveSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintInventoryTenFiveSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintInventoryOneDiomTable 打印仓库盘点装箱(一维格式)

        /// <summary>
        /// Onediom pdtmbox endpoint, calling GetPrintInventoryOneDiomTable with the same two names
        /// and keys as its siblings.
        /// </summary>
        [
          ApiAttr("business.print.pdtmbox.onediom.get", "打印仓库盘点装箱单一维格式")]
public CloudDataEntity GetPrintInventoryOneDiomTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S"; 
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintInventoryOneDiomTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }
        #endregion

        #region GetPrintXjTenSizeTable 打印下级店铺装箱(十尺码)

        /// <summary>
        /// Routes xjselltmbox.ten.get to GetPrintXjTenSizeTable in the plain two-table form. Its
        /// sibling GetPrintXjTenSizeTable2 shares the key prefix but calls a different data-access
        /// method and adds a depot argument.
        /// </summary>
        [
          ApiAttr("business.print.xjselltmbox.ten.get", "打印下级店铺装箱单(十尺码)")]
public CloudDataEntity GetPrintXjTenSizeTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S";
                     
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    da.GetPrintXjTenSizeTable(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }

        #endregion

        #region 按销售价打印  GetPrintXjTenSizeTable2

        /// <summary>
        /// Routes xjselltmbox.ten2.get to GetPrintXjEvlaLiaTable2, so unlike most endpoints its
        /// data-access name does not follow the size naming of its key. The table names and JSON
        /// keys are the same two as elsewhere.
        /// </summary>
        [
          ApiAttr("business.print.xjselltmbox.ten2.get", "发货装箱单按销售价打印")]
public CloudDataEntity GetPrintXjTenSizeTable2()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    string Tmboxids = this.self.Get("id").Value;
                    string TableNameM = this.self.GetTempTable + "M";
                    string TableNameS = this.self.GetTempTable + "S"; 
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;

                    DAPrintTmBox da = new DAPrintTmBox();
                    // self.Depot_Id is inserted between the company and the flags, making this the
                    // only call in the class with a depot argument. The argument list is one
                    // longer than its neighbours', so the flags are the seventh and eighth
                    // arguments here.
                    da.GetPrintXjEvlaLiaTable2(db, TableNameM, TableNameS, Tmboxids, this.GetCompany(), this.self.Depot_Id, viewcost, viewprice);

                    DbObject obj = new DbObject();
                    obj.Add("main_table", TableNameM);
                    obj.Add("sub_table", TableNameS);


                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }

        #endregion

        #region SellTmboxDiffTable 打印发货装箱差异

        /// <summary>
        /// Differs from the other endpoints in two ways: the id value is parsed as a JSON array,
        /// and only one table name is produced and returned. It calls
        /// DAPrintTmBox.SellTmboxDiffTable.
        /// </summary>
        [
          ApiAttr("business.print.selltmboxdiffdata.get", "打印发货装箱差异")]
public CloudDataEntity SellTmboxDiffTable()
        {
            CloudDataEntity result = new CloudDataEntity();

                using (DbBase db = this.self.GetDbBase())
                {
                    // Only the M name is derived; there is no S or G table for this endpoint.
                    string TableNameM = this.self.GetTempTable + "M";
                    // The id text must be JSON for an array whose elements carry an id field,
                    // since the next step reads that field from each element. The other endpoints
                    // pass id through without parsing.
                    DbArray Ids = JsonHelper.JsonToDbArray(this.self.Get("id").Value);
                    // The id field of each element is combined with "','" as the separator
                    // argument, a string that itself contains quote characters, unlike the plain
                    // id text the other endpoints forward.
                    string ids = sfStringHelper.GetArrayJoinStr(Ids, "id", "','");
                    
                    bool viewcost = this.self.GetMenuPower.byViewcost;
                    bool viewprice = this.self.GetMenuPower.byViewpirce;
                    DAPrintTmBox da = new DAPrintTmBox();
                    // Receives one table name where the others receive two, plus the combined ids.
                    // Company and the two flags follow in the same relative order as elsewhere,
                    // one position earlier.
                    da.SellTmboxDiffTable(db, TableNameM, ids, this.GetCompany(), viewcost, viewprice);

                    DbObject obj = new DbObject();
                    // main_table is the only key written, so this endpoint's JSON has neither
                    // sub_table nor sub_table2.
                    obj.Add("main_table", TableNameM);

                    result.Data = JsonHelper.ModelToJson(obj);

                }
            return result;
        }

        #endregion

    }
}
