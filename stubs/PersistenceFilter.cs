// Stand-in for the report library's persistence: it reads and writes the definition's XML as it is.
using System.IO;
using System.Xml;
using System.Xml.Linq;
using GrapeCity.ActiveReports.PageReportModel;

namespace GrapeCity.ActiveReports.Rdl.Persistence
{
  public class ReportComponentFactory
  {
    public static readonly ReportComponentFactory Instance = new ReportComponentFactory();
  }

  public class PersistenceFilter
  {
    // The factory, report, locator and flags are what the caller hands on; writing the XML needs none of them.
    public PersistenceFilter(ReportComponentFactory factory, Report report, ResourceLocator resourceLocator, object context, bool flag)
    {
    }

    public static Report Load(TextReader reader, ResourceLocator resourceLocator, bool flag)
    {
      return new Report(XDocument.Load(reader).Root);
    }

    public void SerializeRoot(Report report, XmlWriter writer)
    {
      writer.WriteStartDocument();
      report.Root.WriteTo(writer);
    }
  }
}
