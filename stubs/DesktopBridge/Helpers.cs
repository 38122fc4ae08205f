// Stand-in for DesktopBridge.Helpers (package not served): the program runs as a plain desktop install, never as a packaged (UWP/store) app.
namespace DesktopBridge
{
    public class Helpers
    {
        /// <summary>False: not installed as a packaged app (so no store update check).</summary>
        public bool IsRunningAsUwp()
        {
            return false;
        }
    }
}
