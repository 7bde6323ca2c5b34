using System.IO;
using System.Linq;
using System.Windows.Forms;
using SingleInstancing;
using Xunit;

namespace Tests
{
    [Collection("form")]
    public class DownloadTests
    {
        // Every file lands in <folder>/<container, runs of other characters as '-'>/<file>,
        // byte for byte, and each status reaches the API. The start and complete traces
        // reach Application Insights, stamped by EnvironmentInitializer.
        [Fact]
        public void QueueDownloadsEveryFileAndReportsItsStatus()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                Assert.Equal("Queued", h.Text("lblStatus4"));
                Assert.Equal("3", h.Text("lblTotalNoOffilesinQueueCount"));
                // A row says Complete only after the counts are refreshed for it.
                h.Until(() => h.Text("lblStatus1") == "Complete" && h.Text("lblStatus4") == "Complete", 60);
                Assert.Equal("3", h.Text("lblNoOffilesDownloadedCount"));
                Assert.Equal("0", h.Text("lblNooffilesRemainingCount"));
                Assert.Equal("100%", h.Text("lblPercent4"));
                Assert.Equal(Harness.Served(11, 16777216), Harness.Bytes(Path.Combine(h.Folder, "Course-One", "a.bin")));
                Assert.Equal(Harness.Served(21, 12582912), Harness.Bytes(Path.Combine(h.Folder, "Course-Two", "c.bin")));
                Assert.Contains("downloadStatus=Download%20Complete%20Successfully&downloadFileId=12&partnerId=0", h.StubLog());
                h.Until(() => h.Find("btnClearDownloadlistfromlist").Visible, 10);
                Harness.WaitFor(() => h.StubLog().Contains("telemetry AppTraces 'Download Completed for the file : c.bin'"), 10);
                var start = h.StubLog().Split('\n').Single(l => l.Contains("'Download Start for the file : a.bin'"));
                Assert.Contains("\"MethodName\": \"DownloadFile\"", start);
                Assert.Contains("\"EnvironmentName\": \"Local\"", start);
                Assert.Contains("\"IctoId\": \"LDM-0001\"", start);
            }
        }

        // Clearing empties the list and the counts and deletes the customer's queue.
        [Fact]
        public void ClearRemovesRowsAndTheQueue()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                h.Until(() => h.Find("btnClearDownloadlistfromlist").Visible, 60);
                h.Click("btnClearDownloadlistfromlist");
                Assert.Equal(0, Harness.Run(() => h.Find("downloadPanel").Controls.Count));
                Assert.Equal("0", h.Text("lblTotalNoOffilesinQueueCount"));
                Assert.Contains("DeleteFilesByCustomerID?customerID=0 -> 200 5", h.StubLog());
            }
        }

        // A job handed over after a first launch with nothing to download still starts.
        [Fact]
        public void HandedOverJobStartsAfterAnEmptyFirstLaunch()
        {
            using (var h = new Harness("handover.json"))
            {
                var form = h.Open();
                ((ISingleInstanceEnforcer)form).OnMessageReceived(new MessageEventArgs("1002"));
                h.Until(() => h.Text("lblStatus1") == "Complete", 30);
                Assert.Equal(Harness.Served(31, 131072), Harness.Bytes(Path.Combine(h.Folder, "Later-Course", "d.bin")));
            }
        }

        // Closing with unfinished files only minimizes; once all are done it closes and
        // deletes the customer's queue.
        [Fact]
        public void CloseMinimizesUntilAllFilesAreProcessed()
        {
            using (var h = new Harness("queue.json"))
            {
                var form = h.Open();
                Harness.Run(() => form.Close());
                Harness.WaitFor(() => Harness.Run(() => form.WindowState) == FormWindowState.Minimized, 5);
                Assert.False(Harness.Run(() => form.IsDisposed));
                Assert.DoesNotContain("DeleteFilesByCustomerID", h.StubLog());
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "3", 60);
                Harness.Run(() => form.Close());
                Assert.True(Harness.Run(() => form.IsDisposed));
                Assert.Contains("DeleteFilesByCustomerID?customerID=0", h.StubLog());
            }
        }
    }
}
