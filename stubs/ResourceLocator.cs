// Stand-in for the report library's resource locators: they only carry the report's location.
using System;

namespace GrapeCity.ActiveReports.Rdl
{
  public abstract class ResourceLocator
  {
    public Uri BaseUri { get; set; }
  }

  public class DefaultResourceLocator : ResourceLocator
  {
  }
}
