/*
 * Serves report definitions from the file system over HTTP. GET loads the .rdl or .rdlx file at
 * the path given by the URL-unescaped route value and returns it as JSON. POST parses a JSON
 * report from the body and saves it to that path as XML. Each handler builds a Response, and its
 * WriteTo sets the status, content type and body. A missing file becomes 404 through
 * ReportNotFoundException, and an empty or wrongly suffixed name or a null report becomes 400.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;
using GrapeCity.ActiveReports.PageReportModel;
using GrapeCity.ActiveReports.Rdl;
using GrapeCity.ActiveReports.Rdl.Json;
using GrapeCity.ActiveReports.Rdl.Persistence;
using Newtonsoft.Json;

namespace GrapeCity.ActiveReports.RdlxConverter
{
  internal static class RdlxConverterMiddleware
  {
    public static void Configure(IApplicationBuilder app)
    {
      app.UseRouter(routes => 
      {
        routes.MapGet("/reports/{reportId}", async (context) =>
            {
              // Unescaping lets the route carry a whole path in one segment, so %2F decodes to
              // "/", and the result is used directly as a file path.
              var reportPath = Uri.UnescapeDataString((string) context.GetRouteValue("reportId"));

              await GetReportContent(reportPath)
                .WriteTo(context.Response);
            })
        .MapPost("/reports/{reportId}", async (context) => 
            {
              var reportPath = Uri.UnescapeDataString((string) context.GetRouteValue("reportId"));

              var report = await LoadReportFromJsonAsync(context.Request);
              await UploadReportContent(report, reportPath)
                .WriteTo(context.Response);
            });
      });
    }

    private static async Task<Report> LoadReportFromJsonAsync(HttpRequest request)
    {
      using (var reader = new StreamReader(request.Body))
      {
        return ReportJsonSerializer.Deserialize(await reader.ReadToEndAsync());
      }
    }
    private static Response GetReportContent(string reportId)
    {
      // Name checks run before any disk access, so "a.txt" yields 400 without looking for the
      // file.
      if (string.IsNullOrEmpty(reportId) || !HasValidExtension(reportId))
      {
        return Response.BadRequest;
      }
      try
      {
        var report = GetReport(reportId);
        var reportContent = ReportJsonSerializer.Serialize(report);
        var reportData = new UTF8Encoding().GetBytes(reportContent);
        return Response.File(reportData, "application/json");
      }
      catch (ReportNotFoundException)
      {
        return Response.NotFound;
      }      
    }
    private static Response UploadReportContent(Report report, string reportPath)
    {
      if (string.IsNullOrEmpty(reportPath) || report == null || !HasValidExtension(reportPath))
      {
        return Response.BadRequest;
      }
      SaveReport(reportPath, report);
      return Response.Json(new { reportId = reportPath });
    }

    private static readonly string[] Extensions = new string[] { ".rdl", ".rdlx" };

    private static bool HasValidExtension(string name)
    {
      // The suffix match ignores case, so "Sales.RDLX" passes while "Sales.rdlx.bak" fails.
      return Extensions.Any(ext => name.EndsWith(ext, StringComparison.InvariantCultureIgnoreCase));
    }

    public static Report GetReport(string reportPath)
    {
      if (!File.Exists(reportPath))
      {
        throw new ReportNotFoundException();
      }
      // Loading and saving both give the persistence layer a locator whose BaseUri is the report
      // file's own path.
      var resourceLocator = GetResourceLocator(reportPath);
      using (var fs = File.OpenText(reportPath))
      {
        return PersistenceFilter.Load(fs, resourceLocator, true);
      }
    }
    
    private static ResourceLocator GetResourceLocator(string reportPath)
    {
      return new DefaultResourceLocator() { BaseUri = new Uri(reportPath) };
    }
    
    public static void SaveReport(string reportPath, Report report)
    {
      // The stored name always follows the file name, so saving to reports/Sales.rdlx sets Name to
      // "Sales" whatever the body said.
      report.Name = Path.GetFileNameWithoutExtension(reportPath);
      var directoryName = Path.GetDirectoryName(reportPath);
      if (!Directory.Exists(directoryName))
      {
        Directory.CreateDirectory(directoryName);
      }
      var resourceLocator = GetResourceLocator(reportPath);
      var persFilter = new PersistenceFilter(ReportComponentFactory.Instance, report, resourceLocator, null, false);
      // XML is built in memory and the file is written only after serialization finishes, so a
      // serialization error leaves any existing file unchanged.
      var content = new MemoryStream();
      using (var sw = new StreamWriter(content, Encoding.UTF8))
      using (var writer = XmlWriter.Create(sw))
      {
        persFilter.SerializeRoot(report, writer);
        // Flush pushes buffered XML through to the MemoryStream before the usings dispose the
        // writers, and ToArray still works on the closed stream.
        writer.Flush();
      }
      File.WriteAllBytes(reportPath, content.ToArray());
    }
  }
  
  public class ReportNotFoundException : Exception
  {
    public ReportNotFoundException()
    {
    }
  }
  
  /// <summary>
  /// Pairs a status code with an optional payload. The private subclasses carry either an object to
  /// serialize as JSON or raw bytes with a MIME type. WriteTo picks the body by subclass and writes
  /// only the status for plain instances such as NotFound and BadRequest.
  /// </summary>
  internal class Response
  {
    private class JsonResponse : Response
    {
      public readonly object Result;
      public JsonResponse(int statusCode, object result) : base(statusCode)
      {
        Result = result;
      }
    }
    
    private class FileResponse : Response
    {
      public byte[] Bytes { get; }
      public string MimeType { get; }
      public FileResponse(byte[] bytes, string mimeType) : base(StatusCodes.Status200OK)
      {
        Bytes = bytes;
        MimeType = mimeType;
      }
    }
    public static readonly Response NotFound = new Response(StatusCodes.Status404NotFound);
    public static readonly Response BadRequest = new Response(StatusCodes.Status400BadRequest);
    
    private readonly int _statusCode;
    
    private Response(int statusCode)
    {
      _statusCode = statusCode;
    }
    
    public static Response Json(object result)
    {
      return new JsonResponse(StatusCodes.Status200OK, result);
    }
    
    public static Response File(byte[] bytes, string mimeType)
    {
      return new FileResponse(bytes, mimeType);
    }
    public async Task WriteTo(HttpResponse response)
    {
      response.StatusCode = _statusCode;
      switch (this)
      {
        case JsonResponse json:
          response.ContentType = "application/json";
          // Serialization uses the JsonConvert default settings, not the MVC JSON options
          // configured at startup.
          await response.WriteAsync(JsonConvert.SerializeObject(json.Result));
          break;
        case FileResponse file:
          response.ContentType = file.MimeType;
          using (var memoryStream = new MemoryStream(file.Bytes))
          {
            await memoryStream.CopyToAsync(response.Body);
          }
          break;
      }
    }
  }
}
