/*
 * Draws a localized hint string in gray 28-point Verdana, centered over the element it adorns, on
 * each render pass.
 */
using Calsatra.SeaConfig.Core.Misc;
using System.Globalization;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Calsatra.SeaConfig.StndApp
{
    public class HintAdorner : Adorner
    {
        public HintAdorner(UIElement adornedElement) : base(adornedElement)
        {
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            var fontSize = 28;
            // The text is measured with this adorner's own DPI scale, so its width and height
            // match what is actually drawn.
            var hintText = new FormattedText(
                LocalizationHelper.GetValue("DataConversionWindow.DropFilesHere"),
                CultureInfo.InvariantCulture,
                FlowDirection.LeftToRight,
                new Typeface("Verdana"),
                fontSize,
                Brushes.Gray,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

            // Half the text size is subtracted from the element's center, e.g. a 400x200 element
            // and 200x34 text give an origin of (100, 83).
            drawingContext.DrawText(hintText, new Point(size.Width / 2 - hintText.Width / 2, size.Height / 2 - hintText.Height / 2));
        }
    }
}
