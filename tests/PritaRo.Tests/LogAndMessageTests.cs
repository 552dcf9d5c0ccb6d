/*
 * These tests cover four host-facing behaviours: the dotted chain of log sources, the script debug
 * switch in the registry, message boxes that answer without a user, and skipping a region that
 * cannot be made. TraceRecorder captures what SLLSLoggingClass.Log and the loading code write to
 * Trace. WarningBox.IgnoreWarning is static and shared by every test. Each test that sets it puts
 * it back to false in a finally block, so the other tests see the default.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using SLLogDllLib;
using Xunit;

namespace PritaRo.Tests
{
    public class LogAndMessageTests
    {
        /// <summary>
        /// Collects what is written to System.Diagnostics.Trace while it is alive.
        /// </summary>
        sealed class TraceRecorder : TraceListener
        {
            public readonly System.Text.StringBuilder Text = new System.Text.StringBuilder();
            /// <summary>
            /// Trace.Listeners is process-wide. Adding in the constructor and removing in Dispose
            /// limits the capture to the using block.
            /// </summary>
            public TraceRecorder() { Trace.Listeners.Add(this); }
            public override void Write(string message) { Text.Append(message); }
            public override void WriteLine(string message) { Text.AppendLine(message); }
            protected override void Dispose(bool disposing) { Trace.Listeners.Remove(this); base.Dispose(disposing); }
        }

        [Fact]
        public void LogsChainProjectObjectAndRegionAndTraceErrors()
        {
            using (var project = Sample.LoadFile())
            using (var trace = new TraceRecorder())
            {
                // The last object's first region. Its source is project, object and region names
                // joined by dots.
                TitleRegionBase crawl = project.Items.Last().Items[0];
                Assert.Equal("Evening news.Ticker.Crawl", crawl.TitleLog.Source);

                SLLSLoggingClass host = new SLLSLoggingClass();
                host.SetSource("Playout");
                // Handing the project a host logger makes it the root parent. GetAllSources then
                // prefixes the parent's chain and a dot, giving "Playout." before the old chain.
                project.SetLogginObjectInternal(host);
                Assert.Equal("Playout.Evening news.Ticker.Crawl", crawl.TitleLog.Source);

                var ex = Assert.Throws<SLArgumentException>(() => crawl.Name = "Clock");
                // Log writes "sources [type] message". Only the exception message's first line is
                // compared, with any trailing carriage return removed, because the full message
                // may span several lines.
                Assert.Contains("Playout.Evening news.Ticker.Crawl [TitleError] " + ex.Message.Split('\n')[0].TrimEnd('\r'), trace.Text.ToString());
            }
        }

        [Fact]
        public void TheScriptDebugSwitchIsReadFromTheRegistry()
        {
            const string key = @"Software\BelnoTia\FDTitle";
            try
            {
                // Writes 1 through the process's default registry view. ReadTraceDebugRegKey must
                // report it as on.
                using (RegistryKey k = Registry.CurrentUser.CreateSubKey(key))
                {
                    k.SetValue("TraceDebug", 1);
                }
                Assert.True(TitleProjectBase.ReadTraceDebugRegKey());
                // Overwrites the value with 0 through the 32-bit view. The test expects
                // ReadTraceDebugRegKey to see this 0.
                using (RegistryKey k = RegistryWow64.OpenSubKey(Registry.CurrentUser, key, true, RegistryWow64.RegWow64Options.KEY_WOW64_32KEY))
                {
                    k.SetValue("TraceDebug", 0);
                }
                Assert.False(TitleProjectBase.ReadTraceDebugRegKey());
            }
            finally
            {
                // Passing false makes the delete quiet if the key is already gone, so the cleanup
                // cannot mask an earlier failed assertion.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            // Once the key is deleted, a missing key must read as off.
            Assert.False(TitleProjectBase.ReadTraceDebugRegKey());
        }

        [Fact]
        public void SuppressedBoxesAnswerByThemselves()
        {
            // The HWarningResult code is what marks this exception as a warning rather than an
            // error.
            Exception warning = new SLException(null, "careful", WarningBox.HWarningResult);
            Assert.Equal(DialogResult.OK, WarningBox.Show(new Exception("broken"), "Logo"));
            // Without IgnoreWarning, a warning and a WarningCreation question both answer No, and
            // a plain error answers OK, all without showing anything to a user.
            Assert.Equal(DialogResult.No, WarningBox.Show(warning, "Logo"));
            Assert.Equal(DialogResult.No, WarningBox.Show("skip?", "Logo", WarningBox.MessageType.WarningCreation));
            WarningBox.IgnoreWarning = true;
            try
            {
                // With IgnoreWarning set, the same warning answers Yes instead of No.
                Assert.Equal(DialogResult.Yes, WarningBox.Show(warning, "Logo"));
                Assert.Equal(DialogResult.OK, WarningBox.Show("broken", "Logo", WarningBox.MessageType.Error));
            }
            finally
            {
                WarningBox.IgnoreWarning = false;
            }
        }

        [Fact]
        public void ARegionThatCannotBeMadeIsSkippedOnlyWhenTheUserAgrees()
        {
            // One object holds two regions. A uses a valid element; B names the element "Nowhere",
            // which cannot be made.
            string xml = ProjectFileTests.Project("count=\"1\" size=\"720, 576\"",
                "<Regions count=\"2\" name=\"Obj\"><region name=\"A\" " + ProjectFileTests.Element + " /><region name=\"B\" element=\"Nowhere\" /></Regions>");
            using (var trace = new TraceRecorder())
            {
                // By default the failure to make B aborts the whole load with ProcessedException,
                // and the reason is written to Trace.
                Assert.Throws<ProcessedException>(() => Sample.Load(xml));
                Assert.Contains("Unknown title element 'Nowhere'.", trace.Text.ToString());
            }
            WarningBox.IgnoreWarning = true;
            try
            {
                using (var project = Sample.Load(xml))
                {
                    // Once warnings are ignored, B is skipped and the load succeeds with only A.
                    Assert.Equal(new[] { "A" }, project.Items.First().Items.Select(r => r.Name));
                }
            }
            finally
            {
                WarningBox.IgnoreWarning = false;
            }
        }
    }
}
