/*
 * Rollover modifier that handles only mouse moves raised on its own chart, ignoring those relayed
 * from linked charts, and drops out-of-range errors from the base handler.
 */
using System;
using SciChart.Charting.ChartModifiers;
using SciChart.Core.Utility.Mouse;

namespace Calsatra.SeaConfig.ViewControls
{
    public class IgnoresSlaveEventsRolloverModifier : RolloverModifier
    {
        public override void OnModifierMouseMove(ModifierMouseArgs e)
        {
            if (e.IsMaster)
            {
                try
                {
                    // When this throws ArgumentOutOfRangeException, that move simply shows no
                    // rollover update.
                    base.OnModifierMouseMove(e);
                }
                catch (ArgumentOutOfRangeException)
                {
                }
            }
        }
    }
}
