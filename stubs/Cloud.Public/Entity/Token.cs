// Stand-in for the framework's report tokens: the names of the columns and tables that the
// custom reports build their SQL from; each token's value is its own name.
namespace Cloud.Public.Entity
{
    public static class Token
    {
        public const string backdate = "backdate";
        public const string backrate = "backrate";
        public const string base_merc_one = "base_merc_one";
        public const string bill = "bill";
        public const string bill_commment = "bill_commment";
        public const string chk_date = "chk_date";
        public const string chk_name = "chk_name";
        public const string clothingid = "clothingid";
        public const string code = "code";
        public const string colorid = "colorid";
        public const string colorname = "colorname";
        public const string cr_date = "cr_date";
        public const string cr_name = "cr_name";
        public const string cz_code = "cz_code";
        public const string data_table = "data_table";
        public const string depot_name = "depot_name";
        public const string depotid = "depotid";
        public const string discount = "discount";
        public const string exp_number = "exp_number";
        public const string get_address = "get_address";
        public const string get_name = "get_name";
        public const string get_phone = "get_phone";
        public const string getdepotst_area = "getdepotst_area";
        public const string getdepotst_level = "getdepotst_level";
        public const string getst_commissioner = "getst_commissioner";
        public const string getst_depotarea = "getst_depotarea";
        public const string getst_depotclassify = "getst_depotclassify";
        public const string getst_mcharea = "getst_mcharea";
        public const string getst_mchclassfy = "getst_mchclassfy";
        public const string getst_mchcommissioner = "getst_mchcommissioner";
        public const string getst_sup_area = "getst_sup_area";
        public const string getsure_date = "getsure_date";
        public const string indent_code = "indent_code";
        public const string j_cost = "j_cost";
        public const string j_price = "j_price";
        public const string jcsums = "jcsums";
        public const string jpsums = "jpsums";
        public const string m_type = "m_type";
        public const string nums = "nums";
        public const string oldclothing = "oldclothing";
        public const string s_price = "s_price";
        public const string salestype = "salestype";
        public const string salestype_order = "salestype_order";
        public const string sell_date = "sell_date";
        public const string selltype = "selltype";
        public const string selltype_order = "selltype_order";
        public const string set_date = "set_date";
        public const string setdepot_name = "setdepot_name";
        public const string setdepotid = "setdepotid";
        public const string setdepotst_area = "setdepotst_area";
        public const string setdepotst_level = "setdepotst_level";
        public const string setst_commissioner = "setst_commissioner";
        public const string setst_depotarea = "setst_depotarea";
        public const string setst_depotclassify = "setst_depotclassify";
        public const string setst_mcharea = "setst_mcharea";
        public const string setst_mchclassfy = "setst_mchclassfy";
        public const string setst_mchcommissioner = "setst_mchcommissioner";
        public const string setst_sup_area = "setst_sup_area";
        public const string size_name = "size_name";
        public const string size_showorder = "size_showorder";
        public const string sizeid = "sizeid";
        public const string spsums = "spsums";
        public const string st_hcsums = "st_hcsums";
        public const string st_jcsums = "st_jcsums";
        public const string st_jpsums = "st_jpsums";
        public const string st_xpsums = "st_xpsums";
        public const string style_comment = "style_comment";
        public const string style_h_cost = "style_h_cost";
        public const string style_help = "style_help";
        public const string style_name = "style_name";
        public const string styleid = "styleid";
        public const string sure_date = "sure_date";
        public const string sure_name = "sure_name";
        public const string sureday = "sureday";
        public const string suremonth = "suremonth";
        public const string sureyear = "sureyear";
        public const string wms_name = "wms_name";
        public const string x_price = "x_price";
        public const string xpsums = "xpsums";
    }
}
