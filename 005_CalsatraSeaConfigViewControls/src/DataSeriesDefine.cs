/*
 * Plain holder for how one chart line looks: its series name, its stroke colour and an optional Y
 * axis ID.
 */
using System;
using System.Windows.Media;

namespace Calsatra.SeaConfig.ViewControls
{
    public class DataSeriesDefine
    {
        /// <summary>
        /// A null or empty yAxisID keeps the line on the surface's default Y axis in
        /// LineChartControl.
        /// </summary>
        public DataSeriesDefine(String name, Color dsColor, String yAxisID = null)
        {
            this.DataSeriesName = name;
            this.DataStroke = dsColor;
            this.YAxisID = yAxisID;
        }

        public String DataSeriesName;
        public Color DataStroke;
        public String YAxisID;
    }
}
