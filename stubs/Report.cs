// Stand-in for the report library's report definition: it keeps the definition's XML whole.
using System.Xml.Linq;

namespace GrapeCity.ActiveReports.PageReportModel
{
  public class Report
  {
    public Report(XElement root)
    {
      Root = root;
    }

    public XElement Root { get; }

    public string Name
    {
      get { return (string) Root.Attribute("Name"); }
      set { Root.SetAttributeValue("Name", value); }
    }
  }
}
