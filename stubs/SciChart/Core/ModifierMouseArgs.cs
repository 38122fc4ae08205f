// Stand-in for SciChart (not served by any registry): the mouse event a chart modifier receives.
using System;

namespace SciChart.Core.Utility.Mouse
{
    public class ModifierMouseArgs : EventArgs
    {
        /// <summary>True on the surface the mouse is over, false on the surfaces that share its events.</summary>
        public bool IsMaster { get; set; } = true;
    }
}
