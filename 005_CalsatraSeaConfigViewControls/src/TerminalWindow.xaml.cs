/*
 * Interactive terminal window that talks to a device over a TCP or serial link, shows received
 * bytes as hex or ASCII in a WinForms rich text box, and sends typed, recalled or file-loaded
 * command lines. One of the Init overloads must run after construction; it builds the LinkServer
 * and subscribes handlers that run on a pool fiber and marshal to the UI thread through
 * Dispatcher.Invoke. Received text is marked protected, and richTextBoxTextLastEditablePosition
 * records where the user's editable text begins, so Enter in the box can send only the new text.
 * Received and, optionally, sent bytes can be written to a timestamped file under a lock shared by
 * the fiber and the UI thread.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Calsatra.Core;
using Calsatra.Core.Common;
using Calsatra.Core.Nmea;
using Calsatra.Driver.Link;
using Calsatra.SeaConfig.Core;
using Calsatra.Windows.Common;
using Retlang.Channels;
using Retlang.Fibers;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = System.Windows.Forms.OpenFileDialog;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Calsatra.SeaConfig.ViewControls
{
    public partial class TerminalWindow
    {
        /// <summary>
        /// Runs the link's data and exception callbacks off the UI thread; it is started in the
        /// constructor, before Init subscribes to it, and disposed on close.
        /// </summary>
        private readonly PoolFiber fiber = new PoolFiber();
        /// <summary>
        /// Replaced in the constructor by the shared coreContext.CommandHistory, so history is kept
        /// in the context rather than per window.
        /// </summary>
        private readonly StringCollection CommandHistory = new StringCollection();
        private ILinkServer linkServer;
        private IDisposable subscriptionInDataChannel;
        private IDisposable subscriptionExceptionChannel;
        /// <summary>
        /// History position counted back from the newest entry: 0 means not browsing, 1 is the
        /// newest, Count is the oldest.
        /// </summary>
        private int oldCommandIndex;
        /// <summary>
        /// Only the TCP receive handler reads this; it is cleared once the password has been sent,
        /// after which all data is displayed.
        /// </summary>
        private bool authentcationStage = true;
        private readonly Color RESPONSE_COLOR;
        private readonly Color COMMAND_COLOR;
        private CoreContext coreContext;
        /// <summary>
        /// Open recording file, or null when not recording; written on the fiber thread and opened
        /// or closed on the UI thread, so every access goes through writerLock.
        /// </summary>
        private BinaryWriter writer;
        private readonly object writerLock = new object();
        /// <summary>
        /// Set when the window starts closing so a running file upload loop stops sending.
        /// </summary>
        private bool closing;

        /// <summary>
        /// Reads and writes the shared coreContext.AppStyles, so it needs coreContext assigned and
        /// a change made here reaches every user of those styles.
        /// </summary>
        public Font TerminalFont { get { return coreContext.AppStyles.TerminalFont; } set { coreContext.AppStyles.TerminalFont = value; } }


        public TerminalWindow(CoreContext coreContext)
        {
            InitializeComponent();

            StateChanged += MainWindowStateChangeRaised;
            SetValue(ToolTipBehavior.ToolTipEnabledProperty, coreContext.EnableTooltips);

            this.coreContext = coreContext;

            CommandHistory = coreContext.CommandHistory;

            richTextBox1.BackColor = coreContext.AppStyles.TerminalBackgroundColor;
            RESPONSE_COLOR = coreContext.AppStyles.TerminalFontRecieveColor;
            COMMAND_COLOR = coreContext.AppStyles.TerminalFontSendColor;
            TerminalFont = coreContext.AppStyles.TerminalFont;

            richTextBox1.ForeColor = COMMAND_COLOR;
            if (TerminalFont != null)
            {
                richTextBox1.Font = TerminalFont;
            }

            // The menu is WinForms because richTextBox1 is a WinForms control; item order matters,
            // since OnPopup addresses Paste by index 2.
            var contextMenu = new System.Windows.Forms.ContextMenuStrip();
            contextMenu.Opening += OnPopup;

            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Cut", null, CutAction, System.Windows.Forms.Keys.X | System.Windows.Forms.Keys.Control));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Copy", null, CopyAction, System.Windows.Forms.Keys.C | System.Windows.Forms.Keys.Control));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Paste", null, PasteAction, System.Windows.Forms.Keys.V | System.Windows.Forms.Keys.Control));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Select All", null, SelectAllAction, System.Windows.Forms.Keys.A | System.Windows.Forms.Keys.Control));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Clear", null, ClearAction, System.Windows.Forms.Keys.D | System.Windows.Forms.Keys.Control));
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            contextMenu.Items.Add(new System.Windows.Forms.ToolStripMenuItem("Font...", null, SelectFont, System.Windows.Forms.Keys.F | System.Windows.Forms.Keys.Control));

            richTextBox1.ContextMenuStrip = contextMenu;

            // Leaving the command box ends history browsing, so the next Up starts again from the
            // newest entry.
            cmdTb.LostFocus += (d, e) => { oldCommandIndex = 0; };

            fiber.Start();
            cmdTb.Focus();

        }

        private void CommandBinding_CanExecute(object sender, CanExecuteRoutedEventArgs e) => e.CanExecute = true;
        private void CommandBinding_Executed_Minimize(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MinimizeWindow(this);
        private void CommandBinding_Executed_Maximize(object sender, ExecutedRoutedEventArgs e) => SystemCommands.MaximizeWindow(this);
        private void CommandBinding_Executed_Restore(object sender, ExecutedRoutedEventArgs e) => SystemCommands.RestoreWindow(this);
        private void CommandBinding_Executed_Close(object sender, ExecutedRoutedEventArgs e) => SystemCommands.CloseWindow(this);

        /// <summary>
        /// When maximized the border grows to 8 and the restore button replaces the maximize
        /// button; any other state reverses both.
        /// </summary>
        private void MainWindowStateChangeRaised(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                MainWindowBorder.BorderThickness = new Thickness(8);
                RestoreButton.Visibility = Visibility.Visible;
                MaximizeButton.Visibility = Visibility.Collapsed;
            }
            else
            {
                MainWindowBorder.BorderThickness = new Thickness(0);
                RestoreButton.Visibility = Visibility.Collapsed;
                MaximizeButton.Visibility = Visibility.Visible;
            }

        }

        /// <summary>
        /// Opens a TCP link with a login step: while authentcationStage is set, a received chunk
        /// containing "Username" is answered with the username and one starting with "Password"
        /// with the password, neither being displayed. Other chunks are recorded and shown. No
        /// exception channel is subscribed here, so subscriptionExceptionChannel stays null.
        /// </summary>
        public void Init(IPAddress address, int port, string username = "calsatra", string password = "")
        {
            Title += " [" + address + ":" + port + "]";
            linkServer = new LinkServer(new TcpLink(new IPEndPoint(address, port), SessionManagementType.NoNesting));
            subscriptionInDataChannel = linkServer.InDataChannel.Subscribe(fiber, rawDataEventArgs =>
            {
                if (authentcationStage)
                {
                    var loginString = Encoding.ASCII.GetString(rawDataEventArgs.Data);

                    if (loginString.Contains("Username"))
                    {
                        var userBuffer = Encoding.ASCII.GetBytes(username + "\r\n");
                        linkServer.QueForWriting(userBuffer, 0, userBuffer.Length);
                        // Sleeping on the fiber thread holds back handling of the next received
                        // chunk for about 100 ms after each login reply.
                        Thread.Sleep(100);
                        return;
                    }
                    else if (loginString.StartsWith("Password"))
                    {
                        var userBuffer = Encoding.ASCII.GetBytes(password + "\r\n");
                        linkServer.QueForWriting(userBuffer, 0, userBuffer.Length);
                        Thread.Sleep(100);
                        authentcationStage = false;
                        return;
                    }
                }

                // Recording happens on the fiber thread before the UI update, so the file gets the
                // raw bytes whatever display mode is selected.
                DoDataRecording(rawDataEventArgs.Data);

                // Invoke is synchronous, so the fiber waits for the UI to append each chunk and
                // chunks are shown in arrival order.
                Dispatcher.Invoke(new Action(() =>
                {
                    richTextBox1.SelectionColor = RESPONSE_COLOR;
                    // dataStreamPosition is passed by ref so the hex layout continues across
                    // chunks instead of restarting with each one.
                    if (hexRB.IsChecked.GetValueOrDefault())
                    {
                        richTextBox1.AppendText(rawDataEventArgs.Data.ToHexStringUpperWithSpacing(16, 4, ref dataStreamPosition));
                    }
                    else if (asciiRB.IsChecked.GetValueOrDefault())
                    {
                        var s = Encoding.ASCII.GetString(rawDataEventArgs.Data);
                        richTextBox1.AppendText(s);
                    }
                    // Everything received so far is marked protected and the caret moved to the
                    // end; the stored length marks where the user's editable input starts for
                    // rtb_Messages_OnKeyDown.
                    richTextBox1.SelectAll();
                    richTextBox1.SelectionProtected = true;
                    richTextBox1.SelectionLength = 0;
                    richTextBox1.SelectionStart = richTextBox1.Text.Length;
                    richTextBoxTextLastEditablePosition = richTextBox1.Text.Length;
                    richTextBox1.ScrollToCaret();
                }));


            });
            linkServer.Start();
        }

        /// <summary>
        /// Opens a serial link with no login step; every received chunk is recorded and shown.
        /// Unlike the TCP overload, link exceptions are also subscribed.
        /// </summary>
        public void Init(string serialPort, int baudRate, string username = "calsatra", string password = "")
        {
            Title += " [" + serialPort + ":" + baudRate + "]";
            linkServer = new LinkServer(new SerialPortLink(serialPort, baudRate, SessionManagementType.NoNesting));
            subscriptionInDataChannel = linkServer.InDataChannel.Subscribe(fiber, rawDataEventArgs =>
            {
                DoDataRecording(rawDataEventArgs.Data);

                Dispatcher.Invoke(new Action(() =>
                {
                    richTextBox1.SelectionColor = RESPONSE_COLOR;
                    if (hexRB.IsChecked.GetValueOrDefault())
                    {
                        richTextBox1.AppendText(rawDataEventArgs.Data.ToHexStringUpperWithSpacing(16, 4, ref dataStreamPosition));
                    }
                    else if (asciiRB.IsChecked.GetValueOrDefault())
                    {
                        var s = Encoding.ASCII.GetString(rawDataEventArgs.Data);
                        richTextBox1.AppendText(s);
                    }
                    richTextBox1.SelectAll();
                    richTextBox1.SelectionProtected = true;
                    richTextBox1.SelectionLength = 0;
                    richTextBox1.SelectionStart = richTextBox1.Text.Length;
                    richTextBoxTextLastEditablePosition = richTextBox1.Text.Length;
                    richTextBox1.ScrollToCaret();
                }));
            });
            // A link exception is printed in the response colour, protected like received data,
            // and then stops the link, so no further data arrives until a new window is opened.
            subscriptionExceptionChannel = linkServer.ExceptionChannel.Subscribe(fiber, ex =>
            {
                Dispatcher.Invoke(new Action(() =>
                {
                    richTextBox1.SelectionColor = RESPONSE_COLOR;
                    richTextBox1.AppendText(ex.Message);
                    richTextBox1.SelectAll();
                    richTextBox1.SelectionProtected = true;
                    richTextBox1.SelectionLength = 0;
                    richTextBox1.SelectionStart = richTextBox1.Text.Length;
                    richTextBoxTextLastEditablePosition = richTextBox1.Text.Length;
                    richTextBox1.ScrollToCaret();
                    linkServer.Stop();
                }));
            });
            linkServer.Start();
        }

        /// <summary>
        /// Sends the command box text followed by CRLF, echoes it in the command colour unless it
        /// was typed in the rich text box, optionally records it, stores it in history and clears
        /// the box. It needs Init to have created linkServer.
        /// </summary>
        private void button_Send_OnClick(object sender, RoutedEventArgs e)
        {
            richTextBox1.SelectionColor = COMMAND_COLOR;
            // Resetting the position makes the next received hex dump start a fresh layout after
            // each command.
            dataStreamPosition = 0;

            var commandLine = cmdTb.Text + "\r\n";
            // In NMEA mode the text is prefixed with "PNOR," and passed through
            // NMEATools.ToNmeaWoEol before CRLF is added; the echo and recording use this wrapped
            // form.
            if (nmeaCB.IsChecked.GetValueOrDefault())
            {
                commandLine = NMEATools.ToNmeaWoEol("PNOR," + cmdTb.Text, true) + "\r\n";
            }

            var inputStr = commandLine;
            // If the box does not already end in "\n", a newline is put before the echo so the
            // command starts on its own line; a box of one character or less is left as is.
            if (richTextBox1.Text.Length > 1 && richTextBox1.Text.Substring(richTextBox1.Text.Length - 1, 1) != "\n")
            {
                inputStr = Environment.NewLine + inputStr;
            }


            // Text entered in the rich text box is already visible, so only commands from cmdTb
            // are echoed; the trailing CRLF is replaced by Environment.NewLine.
            if (!inputFromRichTextBox)
            {
                richTextBox1.AppendText(inputStr.Substring(0, inputStr.Length - "\r\n".Length));
                richTextBox1.AppendText(Environment.NewLine);
            }

            richTextBox1.SelectionStart = richTextBox1.Text.Length;
            richTextBox1.ScrollToCaret();

            var data = Encoding.ASCII.GetBytes(commandLine);
            // Sent commands are recorded with a leading ">" so they can be told apart from
            // received data in the file.
            if (includeCommands.IsChecked.GetValueOrDefault())
            {
                var dataBuf = Encoding.ASCII.GetBytes(">").Concat(data).ToArray();
                DoDataRecording(dataBuf);
            }
            
            linkServer.QueForWriting(data, 0, data.Length);

            // The oldest entry is dropped once more than 100 are stored, before the new one is
            // added; empty commands are sent but not stored.
            if (CommandHistory.Count > 100) CommandHistory.RemoveAt(0);
            if (!string.IsNullOrEmpty(cmdTb.Text)) CommandHistory.Add(cmdTb.Text);

            oldCommandIndex = 0;

            cmdTb.Clear();

            // Cleared here so the next Send from cmdTb echoes again.
            inputFromRichTextBox = false;

            cmdTb.Focus();

        }

        /// <summary>
        /// Sets closing first to stop an upload loop, closes the recording, then stops the link
        /// before disposing the subscriptions and fiber so no callback runs after teardown. It
        /// relies on Init having run; the exception subscription exists only for serial links.
        /// </summary>
        private void TerminalWindow_OnClosing(object sender, CancelEventArgs e)
        {
            closing = true;
            StopDataRecording();

            linkServer.Stop();
            subscriptionInDataChannel.Dispose();
            if (subscriptionExceptionChannel != null)
                subscriptionExceptionChannel.Dispose();
            fiber.Dispose();
        }

        /// <summary>
        /// Sends the break sequence; on a serial link only its first 6 bytes, without CRLF, are
        /// written twice 100 ms apart, while other links get the whole sequence once.
        /// </summary>
        private void button_SendBreak_OnClick(object sender, RoutedEventArgs e)
        {
            richTextBox1.AppendText(Environment.NewLine);
            dataStreamPosition = 0;

            var data = Encoding.ASCII.GetBytes("K1W%!Q\r\n");

            if (linkServer.BaseLink is SerialPortLink)
            {
                linkServer.QueForWriting(data, 0, 6);
                // This sleep runs on the UI thread, so the window is unresponsive for about 100
                // ms.
                Thread.Sleep(100);
                linkServer.QueForWriting(data, 0, 6);
            }
            else
            {
                linkServer.QueForWriting(data, 0, data.Length);
            }

            cmdTb.Focus();
        }

        /// <summary>
        /// Enter sends the command; Up and Down move through history only when it is not empty.
        /// Example with history [a, b, c]: Up gives c (index 1), Up gives b (2), Down gives c (1),
        /// and a further Down stays on c because the index is clamped to 1..Count.
        /// </summary>
        private void textBox_Command_OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                button_Send_OnClick(null, null);
            }
            else if (CommandHistory.Count != 0)
            {
                if (e.Key == Key.Up)
                {
                    oldCommandIndex++;
                    if (oldCommandIndex < 1) oldCommandIndex = 1;
                    if (oldCommandIndex > CommandHistory.Count) oldCommandIndex = CommandHistory.Count;
                    cmdTb.Text = CommandHistory[CommandHistory.Count - oldCommandIndex];
                }
                else if (e.Key == Key.Down)
                {
                    oldCommandIndex--;
                    if (oldCommandIndex < 1) oldCommandIndex = 1;
                    if (oldCommandIndex > CommandHistory.Count) oldCommandIndex = CommandHistory.Count;
                    cmdTb.Text = CommandHistory[CommandHistory.Count - oldCommandIndex];
                }
            }
        }

        /// <summary>
        /// Sends the break sequence as in button_SendBreak_OnClick and then "MC" with CRLF. On a
        /// serial link the UI thread sleeps about 1.1 s in total, with the last second between the
        /// break and "MC".
        /// </summary>
        private void button_SwitchCommandMode_OnClick(object sender, RoutedEventArgs e)
        {
            richTextBox1.AppendText(Environment.NewLine);
            dataStreamPosition = 0;

            var breakCmd = Encoding.ASCII.GetBytes("K1W%!Q\r\n");
            var mcCmd = Encoding.ASCII.GetBytes("MC\r\n");

            if (linkServer.BaseLink is SerialPortLink)
            {
                linkServer.QueForWriting(breakCmd, 0, 6);
                Thread.Sleep(100);
                linkServer.QueForWriting(breakCmd, 0, 6);
                Thread.Sleep(1000);
            }
            else
            {
                linkServer.QueForWriting(breakCmd, 0, breakCmd.Length);
            }

            linkServer.QueForWriting(mcCmd, 0, mcCmd.Length);

            cmdTb.Focus();
        }

        /// <summary>
        /// Enter in the rich text box selects the text from the last editable position to the end,
        /// strips line breaks, and sends it through button_Send_OnClick with the echo suppressed.
        /// </summary>
        private void rtb_Messages_OnKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                inputFromRichTextBox = true;
                richTextBox1.SelectionStart = richTextBoxTextLastEditablePosition;
                richTextBox1.SelectionLength = richTextBox1.Text.Length - richTextBoxTextLastEditablePosition;
                cmdTb.Text =
                    richTextBox1.SelectedText.Replace(Environment.NewLine, string.Empty).Replace("\n", string.Empty);
                button_Send_OnClick(null, null);
            }
        }

        /// <summary>
        /// Length of the box text when it was last protected or cleared; text after this offset is
        /// what the user typed.
        /// </summary>
        private int richTextBoxTextLastEditablePosition;

        /// <summary>
        /// Sends a chosen ASCII file line by line through button_Send_OnClick, skipping lines that
        /// start with "#"; an empty line is sent as a bare CRLF. Awaiting the delay keeps the UI
        /// responsive between lines, and the loop ends early when the window starts closing.
        /// </summary>
        private async void Button_UploadFile_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog1 = new OpenFileDialog { Multiselect = false };
            if (openFileDialog1.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                using (var stream = new StreamReader(openFileDialog1.FileName, Encoding.ASCII))
                {
                    while (!stream.EndOfStream && !closing)
                    {
                        cmdTb.Clear();
                        var commandString = stream.ReadLine();
                        if (commandString != null && !commandString.StartsWith("#"))
                        {
                            cmdTb.Text = commandString;
                            button_Send_OnClick(sender, e);
                            // Each sent line is followed by a one-second pause before the next is
                            // read.
                            await Task.Delay(1000);
                        }
                    }
                }
            }
        }


        private void richTextBox1_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Enables Paste (index 2) only when the clipboard holds text each time the menu opens.
        /// </summary>
        private void OnPopup(object sender, EventArgs e)
        {
            richTextBox1.ContextMenuStrip.Items[2].Enabled =
                System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.Text);
        }

        /// <summary>
        /// Copies the selection, removes it from the text and moves the editable start to where the
        /// cut began.
        /// </summary>
        private void CutAction(object sender, EventArgs e)
        {
            if (richTextBox1.SelectionLength > 0)
            {
                richTextBox1.Copy();
                richTextBox1.Text = richTextBox1.Text.Remove(richTextBox1.SelectionStart, richTextBox1.SelectionLength);
                richTextBoxTextLastEditablePosition = richTextBox1.SelectionStart;
            }
        }

        private void CopyAction(object sender, EventArgs e)
        {
            if (richTextBox1.SelectionLength > 0)
                richTextBox1.Copy();
        }

        private void PasteAction(object sender, EventArgs e)
        {
            var autoFormat = System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Text);
            if (System.Windows.Forms.Clipboard.ContainsText(System.Windows.Forms.TextDataFormat.Text))
                richTextBox1.Paste(autoFormat);
        }

        private void SelectAllAction(object sender, EventArgs e)
        {
            richTextBox1.SelectAll();
        }

        /// <summary>
        /// Empties the box and resets the editable start to 0, so Enter in the box would send
        /// everything typed afterwards.
        /// </summary>
        private void ClearAction(object sender, EventArgs e)
        {
            richTextBox1.SelectAll();
            richTextBox1.Text = richTextBox1.Text.Remove(richTextBox1.SelectionStart, richTextBox1.SelectionLength);
            richTextBoxTextLastEditablePosition = 0;
        }

        /// <summary>
        /// The dialog opens with the current font; on OK the choice is stored through TerminalFont,
        /// so it is kept in the shared styles.
        /// </summary>
        private void SelectFont(object sender, EventArgs e)
        {
            using (var dlg = new System.Windows.Forms.FontDialog { Font = richTextBox1.Font })
            {
                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    TerminalFont = dlg.Font;
                    richTextBox1.Font = TerminalFont;
                }
            }
        }

        /// <summary>
        /// Running position passed by ref to the hex formatter; set back to 0 on each send, break
        /// or mode switch.
        /// </summary>
        private int dataStreamPosition;
        /// <summary>
        /// Set by Enter in the rich text box so button_Send_OnClick skips the echo, then cleared by
        /// that method.
        /// </summary>
        private bool inputFromRichTextBox;

        /// <summary>
        /// Checking the box starts recording and unchecking it stops recording.
        /// </summary>
        private void CheckBox_Check(object sender, RoutedEventArgs e)
        {
            var chkBox = sender as System.Windows.Controls.CheckBox;
            if (null != chkBox)
            {
                if (chkBox.IsChecked.Value)
                {
                    StartDataRecording();
                }
                else
                {
                    StopDataRecording();
                }
            }
        }

        /// <summary>
        /// Does nothing if a file is already open, so repeated checks do not open a second file.
        /// </summary>
        private void StartDataRecording()
        {
            lock (writerLock)
            {
                if (writer != null)
                    return;

                // The file goes under coreContext.OnlineDataPath with a second-resolution
                // timestamp, e.g. Terminal_20240101T120000.txt for 12:00:00 that day.
                var file = Path.Combine(coreContext.OnlineDataPath,"Terminal_"+DateTime.Now.ToString("yyyyMMddTHHmmss")+".txt");
                // FileShare.Read lets other programs read the file while it is being written.
                writer = new BinaryWriter(File.Open(file, FileMode.Create, FileAccess.ReadWrite, FileShare.Read));
            }
        }

        /// <summary>
        /// Does nothing when no file is open, so both the checkbox and window closing can call it.
        /// </summary>
        private void StopDataRecording()
        {
            lock (writerLock)
            {
                if (writer == null)
                    return;

                writer.Close();
                writer = null;
            }
        }

        /// <summary>
        /// BinaryWriter.Write(byte[]) writes the raw bytes with no length prefix, so the file holds
        /// the exact stream; with no open file the data is dropped.
        /// </summary>
        private void DoDataRecording(byte[] data)
        {
            lock (writerLock)
            {
                if (writer == null)
                    return;
                writer.Write(data);
                // Flushing after each chunk keeps the file up to date for readers while recording
                // continues.
                writer.Flush();
            }
        }
    }
}
