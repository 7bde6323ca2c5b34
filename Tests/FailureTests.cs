using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

namespace Tests
{
    [Collection("form")]
    public class FailureTests
    {
        private static int Requests(Harness h, int fileId) => Regex.Matches(h.StubLog(), "GET /files/" + fileId + "/").Count;

        // Silent retries up to MaxRetryCount (2 in the tests), then Failed with the code's
        // text; 500 offers the row's retry, 404 does not; two failures show "Restart failed
        // downloads"; a file larger than the free space fails without writing.
        [Fact]
        public void FailedFilesAreRetriedThenShownAndCanBeRestarted()
        {
            using (var h = new Harness("failures.json"))
            {
                h.Open();
                h.Until(() => h.Text("lblStatus1") == "Failed", 30);
                // The comment label holds the message cut short with "...", and no file may exist
                // because the space check fails the row before anything is written.
                Assert.Equal("You don't have enough disk space to down...", h.Text("lblComments1"));
                Assert.False(File.Exists(Path.Combine(h.Folder, "Faults", "huge.iso")));
                h.Until(() => h.Text("lblStatus2") == "Failed" && h.Text("lblStatus3") == "Failed" && h.Text("lblStatus4") == "Failed", 90);
                Assert.Equal("404: Please contact support team.", h.Text("lblComments2"));
                Assert.Equal("500: Retry downloading.", h.Text("lblComments3"));
                // Three requests each: the first try plus the two silent retries that
                // MaxRetryCount allows in the tests.
                Assert.Equal(3, Requests(h, 42));
                Assert.Equal(3, Requests(h, 43));
                Assert.False(Harness.Run(() => h.Find("btnRetryDownload2").Visible));
                Assert.True(Harness.Run(() => h.Find("btnRetryDownload3").Visible));
                Assert.True(Harness.Run(() => h.Find("btnRestartFailureDownload").Visible));
                // Takes the first exception trace whose line names the failing address and checks
                // the properties stamped on it.
                var reported = h.StubLog().Split('\n').First(l => l.Contains("telemetry AppExceptions") && l.Contains("/files/42/missing.pdf"));
                Assert.Contains("\"ExceptionMethodname\": \"DownloadFile\"", reported);
                Assert.Contains("\"AppName\": \"Learning Download Manager\"", reported);
                Assert.Contains("\"ServiceOffering\": \"Learning\"", reported);
                // The tray balloon reports the failure too; its text is read on the UI thread
                // through the private notifyIcon1 field.
                Assert.StartsWith("Download Failed for ", Harness.Run(() => Harness.Field<NotifyIcon>(h.Form, "notifyIcon1").BalloonTipText));

                // The row's retry is expected to succeed this time and write exactly the bytes
                // served for file 43.
                h.Click("btnRetryDownload3");
                h.Until(() => h.Text("lblStatus3") == "Complete", 30);
                Assert.Equal(Harness.Served(43, 65536), Harness.Bytes(Path.Combine(h.Folder, "Faults", "flaky-a.zip")));

                h.Click("btnRestartFailureDownload");
                // Restart puts the failed row back in the queue at once, so it reads Queued before
                // its download starts.
                Assert.Equal("Queued", h.Text("lblStatus4"));
                h.Until(() => h.Text("lblStatus4") == "Complete", 30);
                Assert.Equal(Harness.Served(44, 65536), Harness.Bytes(Path.Combine(h.Folder, "Faults", "flaky-b.zip")));
            }
        }

        // With "Overwrite Existing Files" unchecked the prompt names the file; Yes
        // overwrites, No writes the first free name(n).ext, which a resume continues.
        [Fact]
        public void ExistingFileAsksThenOverwritesOrNumbers()
        {
            using (var h = new Harness("existing.json"))
            {
                var folder = Path.Combine(h.Folder, "Again");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "x.bin"), "old");
                File.WriteAllText(Path.Combine(folder, "y.bin"), "old");
                File.WriteAllText(Path.Combine(folder, "y(1).bin"), "old");
                // The checkbox is cleared before any download starts, so the existing x.bin and
                // y.bin raise the prompt.
                h.Open(beforeFirstDownload: form => Harness.Field<CheckBox>(form, "chkOverrideAllDownloads").Checked = false);
                Assert.Contains("x.bin", Harness.Answer("Confirm", "Yes"));
                h.Until(() => h.Text("lblStatus1") == "Complete", 30);
                Assert.Equal(Harness.Served(51, 70000), Harness.Bytes(Path.Combine(folder, "x.bin")));
                // With y.bin and y(1).bin already present, No writes to y(2).bin, the first free
                // numbered name.
                Assert.Contains("y.bin", Harness.Answer("Confirm", "No"));
                // Paused and resumed, the numbered copy is continued and y.bin is left alone.
                h.Until(() => h.Running("2"), 30);
                h.Click("btnPause2");
                // The three-second pause lets part of y(2).bin be written before the resume.
                System.Threading.Thread.Sleep(3000);
                h.Click("btnResume2");
                h.Until(() => h.Text("lblStatus2") == "Complete", 30);
                // A 206 reply shows the resume sent a Range request for the rest of the file
                // instead of starting over.
                Assert.Contains("206 y.bin", h.StubLog());
                Assert.Equal("old", File.ReadAllText(Path.Combine(folder, "y.bin")));
                Assert.Equal(Harness.Served(52, 4194304), Harness.Bytes(Path.Combine(folder, "y(2).bin")));
            }
        }

        // A file sent without a length fails and frees its slot and its connection, so the
        // next file still downloads (one at a time, over one connection).
        [Fact]
        public void FileWithoutLengthFailsAndTheNextStillDownloads()
        {
            using (var h = new Harness("nolength.json"))
            {
                h.Open();
                // Row 1 is sent without a length, and row 2 must still finish after it fails.
                h.Until(() => h.Text("lblStatus1") == "Failed", 30);
                h.Until(() => h.Text("lblStatus2") == "Complete", 30);
                Assert.Equal(Harness.Served(62, 1000), Harness.Bytes(Path.Combine(h.Folder, "Streams", "after.bin")));
            }
        }

        // Checked (the default) overwrites without asking.
        [Fact]
        public void ExistingFileIsOverwrittenWhenChecked()
        {
            using (var h = new Harness("existing.json"))
            {
                var folder = Path.Combine(h.Folder, "Again");
                Directory.CreateDirectory(folder);
                File.WriteAllText(Path.Combine(folder, "x.bin"), "old");
                // The checkbox stays checked, so no prompt is answered and x.bin is replaced by
                // the served bytes.
                h.Open();
                h.Until(() => h.Text("lblStatus1") == "Complete", 30);
                Assert.Equal(Harness.Served(51, 70000), Harness.Bytes(Path.Combine(folder, "x.bin")));
            }
        }
    }
}
