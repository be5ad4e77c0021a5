using Kendo.Core.Export;
using Microsoft.AspNetCore.Mvc;
using MiniExcelLibs;

namespace API
{
    public class ExportToFileService
    {
        /// <summary>
        /// Writes one row per item with the columns' fields under their titles, as xlsx or csv.
        /// </summary>
        public FileStreamResult ExportData(string format, string title, List<ExportColumnSettings> columns, IEnumerable<object> data)
        {
            var rows = data.Select(row => columns.ToDictionary(c => c.Title, c => row.GetType().GetProperty(c.Field).GetValue(row)));
            var csv = format == "csv";
            var stream = new MemoryStream();
            stream.SaveAs(rows, excelType: csv ? ExcelType.CSV : ExcelType.XLSX);
            stream.Position = 0;
            return new FileStreamResult(stream, csv ? "text/csv" : "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet")
            {
                FileDownloadName = $"{title}.{format}"
            };
        }
    }
}
