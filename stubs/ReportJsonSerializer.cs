// Stand-in for the report library's JSON serializer: Newtonsoft.Json converts the definition's XML.
using GrapeCity.ActiveReports.PageReportModel;
using Newtonsoft.Json;

namespace GrapeCity.ActiveReports.Rdl.Json
{
  public static class ReportJsonSerializer
  {
    public static string Serialize(Report report)
    {
      return JsonConvert.SerializeXNode(report.Root);
    }

    public static Report Deserialize(string json)
    {
      var root = JsonConvert.DeserializeXNode(json)?.Root;
      return root == null ? null : new Report(root);
    }
  }
}
