/*
 * Shows the wait cursor from construction until Dispose, which clears the app-wide cursor override
 * to null.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace Calsatra.SeaConfig.ViewControls
{
    public class WaitCursor : IDisposable
    {
        public WaitCursor()
        {
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = null;
        }
    }


}
