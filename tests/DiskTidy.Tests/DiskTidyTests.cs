/*
 * Tests the disk cleaner's scanning, cleaning, window and translation code by creating real files
 * in the user's crash-dump, downloads and temp folders. Each test then checks the sizes, counts or
 * labels that come back. Each test removes what it made in a finally block or at its end. The
 * window test drives the form on the test thread, pumping messages itself until the background
 * scan fills the results list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CDriveCleaner;
using Xunit;

// The tests share the scratch home and the window's UI thread, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CDriveCleaner.Tests
{
    public class DiskTidyTests
    {
        /// <summary>
        /// Returns the crash-dump folder under local application data, creating it first if needed
        /// so tests can write into it; tests delete the whole folder afterwards.
        /// </summary>
        private static string CrashDumps()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CrashDumps");
            Directory.CreateDirectory(folder);
            return folder;
        }

        [Fact]
        public void CleanupScanCountsCandidateFilesAndSkipsLinks()
        {
            string dumps = CrashDumps();
            string outside = Path.Combine(Path.GetTempPath(), "outside");
            Directory.CreateDirectory(outside);
            try
            {
                File.WriteAllBytes(Path.Combine(dumps, "a.dmp"), new byte[100]);
                File.WriteAllBytes(Path.Combine(dumps, "b.dmp"), new byte[250]);
                File.WriteAllBytes(Path.Combine(outside, "c.dmp"), new byte[1000]);
                // Runs the external ln command to make a symbolic link inside the dump folder that
                // points at the outside folder, and waits for it to finish before scanning.
                Process.Start("ln", "-s " + outside + " " + Path.Combine(dumps, "link")).WaitForExit();

                List<CleanupCandidate> candidates = Scanner.ScanCleanupCandidates();
                CleanupCandidate crash = candidates.Single(candidate => candidate.Key == "crash_dumps");

                // Only a.dmp and b.dmp count, 100 + 250 = 350 bytes in 2 files; the 1000-byte
                // c.dmp reachable through the link must not be added.
                Assert.Equal(350, crash.Size);
                Assert.Equal(2, crash.Files);
                // The test command puts TMPDIR at LocalAppData/Temp, as on Windows, so the temp
                // folder, given with a trailing separator, must be scanned once.
                Assert.Single(candidates.Single(candidate => candidate.Key == "user_temp").Paths);
            }
            finally
            {
                File.Delete(Path.Combine(dumps, "link"));
                Directory.Delete(dumps, true);
                Directory.Delete(outside, true);
            }
        }

        [Fact]
        public void CleanupDeletesContentsKeepsRootAndReturnsBytes()
        {
            string root = Path.Combine(Path.GetTempPath(), "clean-root");
            Directory.CreateDirectory(Path.Combine(root, "sub", "deep"));
            File.WriteAllBytes(Path.Combine(root, "a.tmp"), new byte[10]);
            File.WriteAllBytes(Path.Combine(root, "readonly.tmp"), new byte[20]);
            // The read-only file must still be removed and counted, so cleaning has to get past
            // the read-only attribute.
            File.SetAttributes(Path.Combine(root, "readonly.tmp"), FileAttributes.ReadOnly);
            File.WriteAllBytes(Path.Combine(root, "sub", "deep", "b.tmp"), new byte[30]);

            long freed = Scanner.CleanCandidates(new[] { new CleanupCandidate { Key = "test", Paths = new List<string> { root } } });

            // All three files count, nested ones included: 10 + 20 + 30 = 60 bytes.
            Assert.Equal(60, freed);
            Assert.True(Directory.Exists(root));
            Assert.Empty(Directory.GetFileSystemEntries(root));
            // A non-recursive delete works here only because the cleaner left the root empty.
            Directory.Delete(root);
        }

        [Fact]
        public void LargeFileScanListsFilesFromHundredMegabytes()
        {
            string downloads = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
            Directory.CreateDirectory(downloads);
            string exact = Path.Combine(downloads, "exact.iso");
            string smaller = Path.Combine(downloads, "smaller.iso");
            try
            {
                using (FileStream stream = File.Create(exact))
                {
                    // Exactly 100 MiB, 104857600 bytes, checks that the size threshold is
                    // inclusive.
                    stream.SetLength(100L * 1024 * 1024);
                }
                using (FileStream stream = File.Create(smaller))
                {
                    // One byte under the threshold, 104857599 bytes, must be left out of the list.
                    stream.SetLength(100L * 1024 * 1024 - 1);
                }

                List<LargeFileItem> files = Scanner.ScanLargeFiles();

                Assert.Equal(100L * 1024 * 1024, files.Single(file => file.Path == exact).Size);
                Assert.DoesNotContain(files, file => file.Path == smaller);
            }
            finally
            {
                Directory.Delete(downloads, true);
            }
        }

        [Fact]
        public void WindowShowsDriveAndLogRelabelsAndCleansNothingUnchecked()
        {
            string dump = Path.Combine(CrashDumps(), "kept.dmp");
            File.WriteAllBytes(dump, new byte[500]);
            SynchronizationContext previous = SynchronizationContext.Current;
            // With a Windows Forms context installed, work the form starts can resume on this
            // thread when Application.DoEvents pumps messages; the previous context is restored in
            // the finally block.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            // The form starts in English only because the UI culture is English, which the English
            // label checks below rely on.
            Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
            try
            {
                using (MainForm form = new MainForm())
                {
                    form.Show();
                    Assert.StartsWith("C: ", form.driveLabel.Text);
                    Assert.NotEqual("Total: ", form.totalLabel.Text);
                    Assert.Equal("No logs yet.", form.logBox.Text);

                    form.scanButton.PerformClick();
                    Stopwatch watch = Stopwatch.StartNew();
                    // Pumps messages until the scan adds at least one row, giving up after 30
                    // seconds so a stalled scan fails the asserts instead of hanging.
                    while (form.resultsList.Items.Count == 0 && watch.Elapsed < TimeSpan.FromSeconds(30))
                    {
                        Application.DoEvents();
                    }
                    Assert.StartsWith("Scan finished.", form.stateLabel.Text);
                    // Nothing is checked, so cleaning must leave the dump file in place and keep
                    // the scan-finished status.
                    form.cleanButton.PerformClick();
                    Application.DoEvents();
                    Assert.True(File.Exists(dump));
                    Assert.StartsWith("Scan finished.", form.stateLabel.Text);

                    // Switching the language must relabel the title, every tab and the rows
                    // already in the results list.
                    form.chineseRadio.Checked = true;
                    Assert.Equal("C盘清理大师", form.Text);
                    Assert.Equal(new[] { "首页", "大文件", "日志", "设置" }, form.tabs.TabPages.Cast<TabPage>().Select(page => page.Text));
                    Assert.Equal("用户临时文件", form.resultsList.Items[0].Text);
                }
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
                Directory.Delete(Path.GetDirectoryName(dump), true);
            }
        }

        [Fact]
        public void TranslationFallsBackToEnglishAndToTheKey()
        {
            // Unknown languages fall back to English, and unknown keys come back unchanged.
            Assert.Equal("首页", Translation.Get("zh", "home"));
            Assert.Equal("Home", Translation.Get("fr", "home"));
            Assert.Equal("no_such_key", Translation.Get("zh", "no_such_key"));
        }
    }
}
