/*
 * Callback for a time range selected with the mouse, returning bool.
 */
using System;

namespace Calsatra.SeaReport.Flow.Controls
{
    public delegate bool MouseAreaSelectionHandler(object sender, DateTime start, DateTime end);
}
