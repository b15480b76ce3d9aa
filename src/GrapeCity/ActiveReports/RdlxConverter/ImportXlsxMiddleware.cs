/*
 * Registers three POST routes that each read an uploaded Excel workbook as the raw request body.
 * One returns the workbook's sheet list as JSON. The other two convert the chosen sheets into a
 * report definition, one through ConvertToRdl and one through ConvertToPage, and return its JSON
 * serialization as UTF-8 bytes.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using GrapeCity.ActiveReports.Imports.Excel;
using GrapeCity.ActiveReports.Rdl.Json;

namespace GrapeCity.ActiveReports.RdlxConverter
{
  internal static class ImportXlsxMiddleware
  {
    public static void Configure(IApplicationBuilder app)
    {
      app.UseRouter(routes =>
      {
        routes.MapPost("/import/xlsx/getsheets", async (context) =>
            {
              await Response.Json(ExcelConverter.GetSheets(context.Request.Body))
                .WriteTo(context.Response);
            })
          .MapPost("/import/xlsx/getcpl", async (context) =>
            {
              // Flags count as true only when their first query value equals "true" exactly, so
              // "True" or "1" means false.
              var merge = context.Request.Query["mergeSheets"][0] == "true";
              // When merging, every sheetName value is passed on. Otherwise only the first is
              // used, so ?sheetName=A&sheetName=B without merging converts only A.
              var names = merge 
                        ? context.Request.Query["sheetName"].ToArray()
                        : new string[] { context.Request.Query["sheetName"][0] };

              var importFormulas = context.Request.Query["importFormulas"][0] == "true";
              var dictionary = ExcelConverter.ConvertToRdl(context.Request.Body, names, merge, importFormulas);
              // Only the report under the dictionary's first key is serialized, and any further
              // entries are ignored.
              string reportContent = ReportJsonSerializer.Serialize(dictionary[dictionary.Keys.First()]);
              var reportData = new UTF8Encoding().GetBytes(reportContent);
              await Response.File(reportData, "application/json")
                .WriteTo(context.Response);
            })
          .MapPost("/import/xlsx/getfpl", async (context) =>
            {
              var merge = context.Request.Query["mergeSheets"][0] == "true";
              var names = merge
                            ? context.Request.Query["sheetName"].ToArray()
                            : new string[] { context.Request.Query["sheetName"][0] };

              var importFormulas = context.Request.Query["importFormulas"][0] == "true";
              var dictionary = ExcelConverter.ConvertToPage(context.Request.Body, names, merge, importFormulas);
              string reportContent = ReportJsonSerializer.Serialize(dictionary[dictionary.Keys.First()]);
              var reportData = new UTF8Encoding().GetBytes(reportContent);
              await Response.File(reportData, "application/json")
                .WriteTo(context.Response);
            });
      });
    }
  }
}
