/*
 * Integration tests that host the app's Startup in an in-memory TestServer and call it over HTTP.
 * The report tests write a small report XML file into a temp folder and then GET or POST it at
 * /reports/ followed by its escaped absolute path. The import tests post an in-memory workbook to
 * the /import/xlsx endpoints and check the JSON they answer. Each test builds its own client, so
 * no server state carries over between tests.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using ClosedXML.Excel;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Xunit;

namespace AspNetMvcApp.Tests
{
  public class ServerTests
  {
    /// <summary>
    /// xUnit creates a new instance for each test, so each test gets its own GUID-named folder;
    /// nothing here deletes it.
    /// </summary>
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

    private static HttpClient CreateClient()
    {
      // The test server rejects synchronous body reads and writes unless this is set.
      var server = new TestServer(new WebHostBuilder().UseStartup<Startup>()) { AllowSynchronousIO = true };
      return server.CreateClient();
    }

    private static string ReportUrl(string path)
    {
      // The whole absolute path travels as one escaped segment, so slashes, colons and "+" are
      // sent as data; "+" becomes "%2B".
      return "/reports/" + Uri.EscapeDataString(path);
    }

    private string WriteReport()
    {
      Directory.CreateDirectory(_folder);
      var path = Path.Combine(_folder, "two+one.rdlx");
      File.WriteAllText(path, "<Report><Body><ReportItems><Textbox Name=\"Title\"><Value>Hello</Value></Textbox>"
        + "<Textbox Name=\"Footer\"><Value>World</Value></Textbox></ReportItems></Body></Report>");
      return path;
    }

    [Fact]
    public async Task GetAnswersTheReportAsJson()
    {
      var response = await CreateClient().GetStringAsync(ReportUrl(WriteReport()));

      // Newtonsoft's XML-to-JSON output writes attributes with an "@" prefix, and it writes an
      // element's text as a string property.
      Assert.Contains("{\"@Name\":\"Title\",\"Value\":\"Hello\"}", response);
      Assert.Contains("{\"@Name\":\"Footer\",\"Value\":\"World\"}", response);
    }

    [Fact]
    public async Task PostSavesTheReportInANewFolderNamedAfterTheFile()
    {
      var client = CreateClient();
      // Round trip: the JSON from GET, with one value changed, is posted back as the new report.
      var json = (await client.GetStringAsync(ReportUrl(WriteReport()))).Replace("Hello", "Changed");
      // The "new" folder does not exist yet, so the server is expected to create it.
      var path = Path.Combine(_folder, "new", "saved+copy.rdl");

      var response = await client.PostAsync(ReportUrl(path), new StringContent(json));

      Assert.Equal("{\"reportId\":\"" + path + "\"}", await response.Content.ReadAsStringAsync());
      var saved = XElement.Load(path);
      // The saved Name comes from the file name without its extension.
      Assert.Equal("saved+copy", (string) saved.Attribute("Name"));
      Assert.Equal("Changed", saved.Element("Body").Element("ReportItems").Element("Textbox").Element("Value").Value);
    }

    [Fact]
    public async Task BadRequestsAnswerTheirStatus()
    {
      var client = CreateClient();
      var path = WriteReport();

      // A .txt extension gives 400, a missing .rdl file gives 404, and a JSON body of null gives
      // 400.
      Assert.Equal(HttpStatusCode.BadRequest, (await client.GetAsync(ReportUrl(Path.ChangeExtension(path, ".txt")))).StatusCode);
      Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync(ReportUrl(path + ".rdl"))).StatusCode);
      Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync(ReportUrl(path), new StringContent("null"))).StatusCode);
    }

    /// <summary>
    /// Sales has text in A1, the number 3 in B1 and the formula B1*2 in B2; Notes has one text
    /// cell.
    /// </summary>
    private static ByteArrayContent Workbook()
    {
      using (var workbook = new XLWorkbook())
      using (var stream = new MemoryStream())
      {
        var sales = workbook.AddWorksheet("Sales");
        sales.Cell("A1").Value = "Pens";
        sales.Cell("B1").Value = 3;
        sales.Cell("B2").FormulaA1 = "B1*2";
        workbook.AddWorksheet("Notes").Cell("A1").Value = "Remember";
        workbook.SaveAs(stream);
        return new ByteArrayContent(stream.ToArray());
      }
    }

    [Fact]
    public async Task GetSheetsAnswersTheNamesInOrder()
    {
      var response = await CreateClient().PostAsync("/import/xlsx/getsheets", Workbook());

      // The names come back in the order the sheets were added.
      Assert.Equal("[\"Sales\",\"Notes\"]", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task GetCplConvertsTheNamedSheetWithItsFormulas()
    {
      // With importFormulas=true, B2's value is "=" followed by its formula text instead of its
      // result.
      var response = await CreateClient().PostAsync("/import/xlsx/getcpl?mergeSheets=false&sheetName=Sales&importFormulas=true", Workbook());
      var report = await response.Content.ReadAsStringAsync();

      Assert.StartsWith("{\"Report\":{\"@Name\":\"Sales\",\"Body\":", report);
      Assert.Contains("{\"@Name\":\"A1\",\"Value\":\"Pens\"}", report);
      Assert.Contains("{\"@Name\":\"B2\",\"Value\":\"=B1*2\"}", report);
      Assert.DoesNotContain("Remember", report);
    }

    [Fact]
    public async Task GetFplMergesTheSheetsWithTheFormulasValues()
    {
      // Repeating sheetName sends both names. Merging gives one report, named after the first
      // sheet and holding both tables.
      var response = await CreateClient().PostAsync("/import/xlsx/getfpl?mergeSheets=true&sheetName=Sales&sheetName=Notes&importFormulas=false", Workbook());
      var report = await response.Content.ReadAsStringAsync();

      Assert.StartsWith("{\"Report\":{\"@Name\":\"Sales\",\"Page\":", report);
      // Without formula import, B2 carries its computed result: 3 times 2 gives 6.
      Assert.Contains("{\"@Name\":\"B2\",\"Value\":\"6\"}", report);
      // Notes has one row with one cell, so the JSON holds single objects rather than arrays.
      Assert.Contains("{\"@Name\":\"Notes\",\"TableRow\":{\"Textbox\":{\"@Name\":\"A1\",\"Value\":\"Remember\"}}}", report);
    }
  }
}
