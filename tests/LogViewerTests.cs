using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using LordaRio.LogViewer;
using LordaRio.ServiceClasses;
using Xunit;

namespace Tests
{
    public class LogViewerTests
    {
        private static T Get<T>(object owner, string field)
        {
            Type type = owner.GetType();
            while (type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static void WaitFor(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        /// <summary>
        /// Runs the action when a modal form of the given kind shows up (the Mono file dialog, the details form).
        /// </summary>
        private static void WhenShown(Func<Form> find, Action<Form> action)
        {
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                Form shown = find();
                if (shown != null && shown.Visible)
                {
                    timer.Dispose();
                    action(shown);
                }
            };
            timer.Start();
        }

        private static string[][] Rows(MainForm form)
        {
            return Get<ListView>(form, "lvLog").Items.Cast<ListViewItem>()
                .Select(item => item.SubItems.Cast<ListViewItem.ListViewSubItem>().Select(sub => sub.Text).ToArray()).ToArray();
        }

        /// <summary>
        /// Starts the viewer as Program.Main does and opens the file through File / Open and its dialog.
        /// </summary>
        private static MainForm Open(string path)
        {
            var form = new MainForm();
            form.Show();
            var dialog = Get<OpenFileDialog>(form, "openFileDialog1");
            WhenShown(() => Get<Form>(dialog, "form"), shown =>
            {
                Get<ComboBox>(dialog, "fileNameComboBox").Text = path;
                Get<Button>(dialog, "openSaveButton").PerformClick();
            });
            Get<ToolStripMenuItem>(form, "mOpenFile").PerformClick();
            WaitFor(() => Get<ListView>(form, "lvLog").Visible && Get<ToolStripStatusLabel>(form, "statusLabelTotal").Text != "");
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
            using (MainForm form = Open(WriteLoggerLog()))
            {
                string[][] rows = Rows(form);
                string[] listed = rows.Select(r => string.Join("|", r.Skip(1))).ToArray();
                Assert.Contains("logviewertest|Debug|debug: disk opened", listed);
                Assert.Contains("logviewertest|Warning|disk <C:> & more", listed);
                Assert.Contains("logviewertest|Error|disk read failed", listed);
                Assert.Contains("logviewertest|Info|done", listed);
                var entry = (LogEntry)Get<ListView>(form, "lvLog").Items[0].Tag;
                Assert.InRange(entry.Time, before, DateTime.Now);
                Assert.Equal(entry.Time.ToString("hh:mm:ss.fff"), rows[0][0]);
                Assert.Equal("Warnings: " + rows.Count(r => r[2] == "Warning"), Get<ToolStripStatusLabel>(form, "statusLabelWarning").Text);
            }
        }

        [Fact]
        public void FilterByText_ThenByTypeCheckbox()
        {
            using (MainForm form = Open(WriteLoggerLog()))
            {
                Get<ToolStripTextBox>(form, "tbFilter").Text = "DISK";
                Get<ToolStripButton>(form, "bFilter").PerformClick();
                WaitFor(() => Rows(form).All(r => r[3].Contains("disk")));
                Assert.Contains(Rows(form), r => r[2] == "Error");

                Get<CheckBox>(form, "cbShowErrors").Checked = false;
                WaitFor(() => Rows(form).All(r => r[2] != "Error"));
                Assert.Equal(new[] { "Debug", "Warning" }, Rows(form).Where(r => r[1] == "logviewertest").Select(r => r[2]).Distinct());
                Assert.False(Get<ToolStripMenuItem>(form, "mShowError").Checked);
            }
        }

        [Fact]
        public void DoubleClick_ShowsEntryDetails()
        {
            using (MainForm form = Open(WriteLoggerLog()))
            {
                var list = Get<ListView>(form, "lvLog");
                ListViewItem item = list.Items.Cast<ListViewItem>().First(i => i.SubItems[3].Text == "disk read failed");
                string details = null;
                WhenShown(() => Application.OpenForms.OfType<DetailsForm>().FirstOrDefault(), shown =>
                {
                    details = shown.Controls["tbDetails"].Text;
                    shown.Close();
                });
                typeof(Control).GetMethod("OnMouseDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(list, new object[] { new MouseEventArgs(MouseButtons.Left, 2, item.Bounds.X + 5, item.Bounds.Y + 3, 0) });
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
                Assert.Equal("Errors: 1", Get<ToolStripStatusLabel>(form, "statusLabelErrors").Text);
                string[] row = Rows(form).Single();
                Assert.Equal("Error", row[2]);
                Assert.StartsWith(path + " is not a log file: ", row[3]);
            }
        }
    }
}
