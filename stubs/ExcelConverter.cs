// Stand-in for the report library's Excel import: ClosedXML reads the workbook, each sheet becomes a table.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ClosedXML.Excel;
using GrapeCity.ActiveReports.PageReportModel;

namespace GrapeCity.ActiveReports.Imports.Excel
{
  public static class ExcelConverter
  {
    public static string[] GetSheets(Stream stream)
    {
      using (var workbook = new XLWorkbook(stream))
      {
        return workbook.Worksheets.Select(sheet => sheet.Name).ToArray();
      }
    }

    public static Dictionary<string, Report> ConvertToRdl(Stream stream, string[] sheetNames, bool mergeSheets, bool importFormulas)
    {
      return Convert(stream, sheetNames, mergeSheets, importFormulas, "Body");
    }

    public static Dictionary<string, Report> ConvertToPage(Stream stream, string[] sheetNames, bool mergeSheets, bool importFormulas)
    {
      return Convert(stream, sheetNames, mergeSheets, importFormulas, "Page");
    }

    private static Dictionary<string, Report> Convert(Stream stream, string[] sheetNames, bool mergeSheets, bool importFormulas, string container)
    {
      using (var workbook = new XLWorkbook(stream))
      {
        var tables = sheetNames
          .Select(name => new XElement("Table", new XAttribute("Name", name),
            workbook.Worksheet(name).RowsUsed().Select(row => new XElement("TableRow",
              row.CellsUsed().Select(cell => new XElement("Textbox", new XAttribute("Name", cell.Address.ToString()),
                new XElement("Value", importFormulas && cell.HasFormula ? "=" + cell.FormulaA1 : cell.GetFormattedString())))))))
          .ToArray();
        var groups = mergeSheets ? new[] { tables } : tables.Select(table => new[] { table }).ToArray();
        return groups
          .Select(group => new XElement("Report", group[0].Attribute("Name"), new XElement(container, new XElement("ReportItems", group))))
          .ToDictionary(root => (string) root.Attribute("Name"), root => new Report(root));
      }
    }
  }
}
