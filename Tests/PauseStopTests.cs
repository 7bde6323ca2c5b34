using System.IO;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Rows of queue.json: 0 container "Course: One" (ParentId 10), 1 a.bin (16 MiB), 2 b.bin,
    /// 3 container "Course Two" (ParentId 20), 4 c.bin (12 MiB); 1 MiB/s per file, three at a time,
    /// over two connections.
    /// </summary>
    [Collection("form")]
    public class PauseStopTests
    {
        private static void WaitUntilRunning(Harness h, string row)
        {
            try
            {
                h.Until(() => h.Running(row), 30);
            }
            catch (System.TimeoutException)
            {
                throw new System.TimeoutException(h.Text("lblStatus" + row) + " " + h.Text("lblPercent" + row) + " " + h.Text("lblComments" + row) + "\n" + h.StubLog());
            }
        }

        // Pause keeps the partial file; resume continues it with a Range request.
        [Fact]
        public void PauseThenResumeContinuesTheFile()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                WaitUntilRunning(h, "1");
                h.Click("btnPause1");
                Assert.Equal("Paused", h.Text("lblStatus1"));
                var path = Path.Combine(h.Folder, "Course-One", "a.bin");
                System.Threading.Thread.Sleep(3000);
                long partial = new FileInfo(path).Length;
                System.Threading.Thread.Sleep(2000);
                Assert.Equal(partial, new FileInfo(path).Length);
                Assert.InRange(partial, 1, 16777215);
                Assert.Equal("Paused", h.Text("lblStatus1"));
                h.Click("btnResume1");
                Assert.Equal("Queued", h.Text("lblStatus1"));
                h.Until(() => h.Text("lblStatus1") == "Complete", 60);
                Assert.Contains("206 a.bin bytes " + partial + "-16777215", h.StubLog());
                Assert.Equal(Harness.Served(11, 16777216), Harness.Bytes(path));
            }
        }

        // Stop cancels the file and deletes what was written of it.
        [Fact]
        public void StopCancelsAndDeletesThePartialFile()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                WaitUntilRunning(h, "1");
                h.Click("btnStop1");
                Assert.Equal("Cancelled", h.Text("lblStatus1"));
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "2", 60);
                Assert.Equal("0", h.Text("lblNooffilesRemainingCount"));
                h.Until(() => !File.Exists(Path.Combine(h.Folder, "Course-One", "a.bin")), 30);
                Assert.True(File.Exists(Path.Combine(h.Folder, "Course-One", "b.bin")));
            }
        }

        // Pause pauses every unfinished file and turns into Resume, which resumes them all.
        [Fact]
        public void PauseAllThenResumeAll()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                WaitUntilRunning(h, "1");
                h.Click("btnPauseAll");
                Assert.Equal("Paused", h.Text("lblStatus1"));
                Assert.Equal("Paused", h.Text("lblStatus4"));
                Assert.True(Harness.Run(() => h.Find("btnResumeAll").Visible));
                System.Threading.Thread.Sleep(6000);
                Assert.Equal("Paused", h.Text("lblStatus4"));
                h.Click("btnResumeAll");
                Assert.True(Harness.Run(() => h.Find("btnPauseAll").Visible));
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "3", 60);
                Assert.Equal(Harness.Served(21, 12582912), Harness.Bytes(Path.Combine(h.Folder, "Course-Two", "c.bin")));
            }
        }

        // Cancel download cancels every unfinished file and deletes the customer's queue.
        [Fact]
        public void CancelDownloadCancelsEveryUnfinishedFile()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                // Seen and clicked in one step on the UI thread, so that neither file can finish
                // in between.
                h.Until(() => Harness.Run(() =>
                {
                    if (!h.Running("1") || !h.Running("4"))
                    {
                        return false;
                    }

                    h.Click("btnCancelAll");
                    return true;
                }), 30);
                Assert.Equal("Cancelled", h.Text("lblStatus1"));
                Assert.Equal("Cancelled", h.Text("lblStatus4"));
                Assert.Contains("DeleteFilesByCustomerID?customerID=0", h.StubLog());
                Assert.True(Harness.Run(() => h.Find("btnClearDownloadlistfromlist").Visible));
            }
        }

        // A container's pause, resume and stop act on its own files alone; the stop, clicked
        // while two files download, reaches the stand-in at once.
        [Fact]
        public void ContainerButtonsActOnTheirOwnFiles()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                WaitUntilRunning(h, "1");
                WaitUntilRunning(h, "4");
                h.Click("btnPause20");
                Assert.Equal("Paused", h.Text("lblStatus4"));
                Assert.NotEqual("Paused", h.Text("lblStatus1"));
                // The paused transfer ends after its current chunk; a resume before that would
                // leave it running beside the resumed one.
                Harness.WaitFor(() => h.StubLog().Contains("client closed c.bin"), 10);
                h.Click("btnResume20");
                Assert.Equal("Queued", h.Text("lblStatus4"));
                Harness.WaitFor(() => h.StubLog().Contains("206 c.bin"), 30);
                h.Click("btnStop20");
                Assert.Equal("Cancelled", h.Text("lblStatus4"));
                Assert.Contains("DeleteFilesByCustomerIDAndContainerID/20?customerID=0 -> 200 2", h.StubLog());
                // The worker deletes the partial file once it reads the stop after its next chunk.
                h.Until(() => !File.Exists(Path.Combine(h.Folder, "Course-Two", "c.bin")), 30);
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "2", 60);
            }
        }
    }
}
