// Stand-in for Xceed.Wpf.Toolkit (not served by the registry): the licence key holder; no key is set, so no licensed theme is applied.
namespace Xceed.Wpf.Toolkit
{
    public static class Licenser
    {
        public static string LicenseKey { get; set; }
    }
}
