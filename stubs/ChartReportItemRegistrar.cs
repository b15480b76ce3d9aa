// Stand-in for the report library's chart registration.
namespace GrapeCity.ActiveReports.Core.ReportItems.Chart.Registry
{
  public static class ChartReportItemRegistrar
  {
    // The definition is kept whole as XML, so chart items need no handler and there is nothing to register.
    public static void Register()
    {
    }
  }
}
