using System;
using System.Drawing;
using System.Windows.Forms;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core;

namespace SeaConfigFormsApp
{
    /// <summary>
    /// Shows the instrument configuration stored with a data file that has no .deploy summary (Data retrieval, View):
    /// the deployment and instrument details parsed from the configuration text, and the text itself.
    /// </summary>
    public class DeploymentConfigurationForm : Form
    {
        private readonly Label headerLabel;
        private readonly PropertyGrid deploymentGrid;
        private readonly PropertyGrid instrumentGrid;
        private readonly TextBox rawTextBox;

        public DeploymentConfigurationForm()
        {
            Text = "Deployment configuration";
            Size = new Size(640, 560);
            MinimizeBox = false;
            ShowInTaskbar = false;

            headerLabel = new Label { Dock = DockStyle.Top, Height = 40, Padding = new Padding(6), AutoEllipsis = true };
            deploymentGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
            instrumentGrid = new PropertyGrid { Dock = DockStyle.Fill, ToolbarVisible = false, HelpVisible = false };
            rawTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false };

            var tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add(Page("Deployment", deploymentGrid));
            tabs.TabPages.Add(Page("Instrument", instrumentGrid));
            tabs.TabPages.Add(Page("Configuration text", rawTextBox));

            var closeButton = new Button { Text = "Close", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            closeButton.Click += (s, e) => Close();
            CancelButton = closeButton;

            Controls.Add(tabs);
            Controls.Add(closeButton);
            Controls.Add(headerLabel);
        }

        /// <param name="config">The parsed configuration, null when the text could not be parsed.</param>
        /// <param name="configIdx">The configuration (plan) index of the data file: 0 for A, 1 for B.</param>
        /// <param name="configRaw">The configuration text as stored on the recorder.</param>
        /// <param name="size">Size of the data file in bytes.</param>
        /// <param name="timestamp">Time of the data file.</param>
        public void Init(CoreContext coreContext, BBPConfiguration config, int configIdx, string configRaw, long size, DateTime timestamp)
        {
            headerLabel.Text = string.Format("Configuration {0} - data file of {1:N0} bytes, {2:yyyy-MM-dd HH:mm:ss}", (char)('A' + configIdx), size, timestamp)
                + (config == null ? Environment.NewLine + "The configuration text could not be read; it is shown as stored." : "");

            deploymentGrid.SelectedObject = config?.Deployment;
            instrumentGrid.SelectedObject = config?.Details;

            rawTextBox.Text = (configRaw ?? "").Replace("\r\n", "\n").Replace("\n", Environment.NewLine);
            if (coreContext?.AppStyles?.TerminalFont != null)
            {
                rawTextBox.Font = coreContext.AppStyles.TerminalFont;
            }
        }

        private static TabPage Page(string title, Control content)
        {
            var page = new TabPage(title);
            page.Controls.Add(content);
            return page;
        }
    }
}
