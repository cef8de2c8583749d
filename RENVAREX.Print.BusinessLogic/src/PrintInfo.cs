/*
 * Holds one print template's record and, when constructed, derives the template's XML file name
 * and upload path from its code and template number.
 */
namespace RENVAREX.Print.BusinessLogic
{
    public class PrintInfo
    {
        public int code { get; set; }

        /// <summary>
        /// 打印模板编号
        /// </summary>
        public string prn_code { get; set; }

        public string name { get; set; }

        public int showorder { get; set; }

        /// <summary>
        /// filename and printfile are computed once in the constructor, so later changes to code or
        /// prn_code do not update them.
        /// </summary>
        public string filename { get; set; }

        public string printfile { get; set; }

        public string api_code { get; set; }

        public string comment { get; set; }

        public string cr_name { get; set; }

        public int dtype { get; set; }

        /// <summary>
        /// 模板实体类
        /// </summary>
        /// <param name="code">编码</param>
        /// <param name="name">名称</param>
        public PrintInfo(int code, string prn_code, string name, int showorder, string api_code, string comment, string cr_name, int dtype = 0)
        {
            this.code = code;
            this.prn_code = prn_code;
            this.name = name;
            this.showorder = showorder;
            this.api_code = api_code;
            this.comment = comment;
            this.cr_name = cr_name;
            this.dtype = dtype;
            // Uses code and prn_code after both are assigned; code 7 with prn_code "A01" gives
            // "PRN7-A01.xml".
            this.filename = string.Format("PRN{0}-{1}.xml", this.code, this.prn_code);
            // Must follow the filename step; the example above yields
            // "/UploadFiles/print/PRN7-A01.xml".
            this.printfile = string.Format("/UploadFiles/print/{0}", this.filename);
        }
    }
}
