using SciChart.Charting.ViewportManagers;
using SciChart.Data.Model;

namespace Calsatra.SeaConfig.ViewControls
{
    /// <summary>
    /// The properties OnlineDataControl.xaml binds to and the code-behind does not hold: one viewport manager per kind
    /// of chart, the Y range of the sensor charts (null: each axis fits its data) and the Y axis font size.
    /// </summary>
    public partial class OnlineDataControl
    {
        /// <summary>
        /// Get-only and created with the control, so each binding sees one manager instance for the
        /// control's lifetime.
        /// </summary>
        public IViewportManager WpfVelViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfAmpViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfCorViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfEchoViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfTiltViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfTempPreVieportManager { get; } = new DefaultViewportManager();

        public IViewportManager WpfAccelViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfMagViewportManagerModifier { get; } = new DefaultViewportManager();

        public IViewportManager WpfAltimeterViewportManagerModifier { get; } = new DefaultViewportManager();

        /// <summary>
        /// Raises no change notification, so a value set after binding is not pushed to the axes.
        /// </summary>
        public IRange SharedRange { get; set; }

        /// <summary>
        /// Get-only, so the font size stays 12 for the control's lifetime.
        /// </summary>
        public double YAxisFontSize { get; } = 12;
    }
}
