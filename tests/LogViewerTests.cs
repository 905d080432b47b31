using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LordaRio.LogViewer;
using LordaRio.ServiceClasses;
using Xunit;

namespace Tests
{
    public class LogViewerTests
    {
        private static string[][] Rows(MainForm form)
        {
            return TestHost.Field<ListView>(form, "lvLog").Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray();
        }

        /// <summary>
        /// Starts the viewer as Program.Main does and opens the file through File / Open and its dialog.
        /// </summary>
        private static MainForm Open(string path)
        {
            var form = new MainForm();
            form.Show();
            var dialog = TestHost.Field<OpenFileDialog>(form, "openFileDialog1");
            MainWindowHost.WhenShown(() => TestHost.Field<Form>(dialog, "form"), shown =>
            {
                TestHost.Field<ComboBox>(dialog, "fileNameComboBox").Text = path;
                TestHost.Field<Button>(dialog, "openSaveButton").PerformClick();
            });
            TestHost.Field<ToolStripMenuItem>(form, "mOpenFile").PerformClick();
            Assert.True(MainWindowHost.WaitFor(() => TestHost.Field<ListView>(form, "lvLog").Visible && TestHost.Field<ToolStripStatusLabel>(form, "statusLabelTotal").Text != "", 20));
            return form;
        }

        private static string WriteLoggerLog()
        {
            Logger.Initialize("logviewertest", "LogViewerTests");
            File.WriteAllText(Logger.LogFile, "<Log>\n</Log>\n");
            Logger.WriteDebug("debug: disk opened");
            Logger.Log(LogType.Warning, "disk <C:> & more");
            Logger.WriteError("disk read failed");
            Logger.WriteInfo("done", true);
            return Logger.LogFile;
        }

        [Fact]
        public void OpensLoggerLog_ListsTypeTimeAndText()
        {
            DateTime before = DateTime.Now.AddSeconds(-1);
            string log = WriteLoggerLog();
            File.WriteAllText(log, File.ReadAllText(log).Replace("</Log>", "<Entry time=\"2026-12-19T15:25:44.030\" product=\"logviewertest\" type=\"Info\">afternoon</Entry>\n</Log>"));
            using (MainForm form = Open(log))
            {
                string[][] rows = Rows(form);
                string[] listed = rows.Select(r => string.Join("|", r.Skip(1))).ToArray();
                Assert.Contains("logviewertest|Debug|debug: disk opened", listed);
                Assert.Contains("logviewertest|Warning|disk <C:> & more", listed);
                Assert.Contains("logviewertest|Error|disk read failed", listed);
                Assert.Contains("logviewertest|Info|done", listed);
                var entry = (LogEntry)TestHost.Field<ListView>(form, "lvLog").Items[0].Tag;
                Assert.InRange(entry.Time, before, DateTime.Now);
                Assert.Equal(entry.Time.ToString("HH:mm:ss.fff"), rows[0][0]);
                Assert.Equal("15:25:44.030", rows.Single(r => r[3] == "afternoon")[0]);
                Assert.Equal("Warnings: " + rows.Count(r => r[2] == "Warning"), TestHost.Field<ToolStripStatusLabel>(form, "statusLabelWarning").Text);
            }
        }

        [Fact]
        public void FilterByText_ThenByTypeCheckbox()
        {
            using (MainForm form = Open(WriteLoggerLog()))
            {
                TestHost.Field<ToolStripTextBox>(form, "tbFilter").Text = "DISK";
                TestHost.Field<ToolStripButton>(form, "bFilter").PerformClick();
                Assert.True(MainWindowHost.WaitFor(() => Rows(form).All(r => r[3].Contains("disk")), 20));
                Assert.Contains(Rows(form), r => r[2] == "Error");

                TestHost.Field<CheckBox>(form, "cbShowErrors").Checked = false;
                Assert.True(MainWindowHost.WaitFor(() => Rows(form).All(r => r[2] != "Error"), 20));
                Assert.Equal(new[] { "Debug", "Warning" }, Rows(form).Where(r => r[1] == "logviewertest").Select(r => r[2]).Distinct());
                Assert.False(TestHost.Field<ToolStripMenuItem>(form, "mShowError").Checked);
            }
        }

        [Fact]
        public void DoubleClick_ShowsEntryDetails()
        {
            using (MainForm form = Open(WriteLoggerLog()))
            {
                var list = TestHost.Field<ListView>(form, "lvLog");
                ListViewItem item = list.Items.Cast<ListViewItem>().First(i => i.SubItems[3].Text == "disk read failed");
                string details = null;
                MainWindowHost.WhenShown<DetailsForm>(shown =>
                {
                    details = shown.Controls["tbDetails"].Text;
                    shown.Close();
                });
                TestHost.Call(list, "OnMouseDoubleClick", new MouseEventArgs(MouseButtons.Left, 2, item.Bounds.X + 5, item.Bounds.Y + 3, 0));
                Assert.Contains("Type: Error", details);
                Assert.Contains("disk read failed", details);
            }
        }

        [Fact]
        public void NotALog_IsReported()
        {
            string path = Path.Combine(Path.GetTempPath(), "logviewer-not-a-log.xml");
            File.WriteAllText(path, "plain text, not a log");
            using (MainForm form = Open(path))
            {
                Assert.Equal("Errors: 1", TestHost.Field<ToolStripStatusLabel>(form, "statusLabelErrors").Text);
                string[] row = Rows(form).Single();
                Assert.Equal("Error", row[2]);
                Assert.StartsWith(path + " is not a log file: ", row[3]);
            }
        }
    }
}
