// Stand-in for the framework's Excel helper: the sheet an uploaded workbook (.xls or .xlsx) is
// read from, through NPOI as the service reads it.
using System.IO;
using NPOI.SS.UserModel;

namespace Cloud.Public.Entity
{
    public class ExcelTool
    {
        /// <summary>The name of the workbook's first sheet.</summary>
        public string GetSheetName(string file)
        {
            using (FileStream stream = File.OpenRead(file)) return WorkbookFactory.Create(stream).GetSheetName(0);
        }
    }
}
