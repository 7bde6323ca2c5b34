using System.IO;
using System.Windows.Forms;
using DownLoadManager;
using DownLoadManager.Properties;
using SingleInstancing;
using Xunit;

namespace Tests
{
    [Collection("form")]
    public class PathChangeTests
    {
        private static string NewFolder(Harness h)
        {
            var folder = Path.Combine(h.Folder, "new");
            Directory.CreateDirectory(folder);
            return folder;
        }

        /// <summary>
        /// Clicks "Change", picks the popup's option when there is one, then the folder.
        /// </summary>
        private static void Change(Harness h, string folder, string option = null)
        {
            Harness.Run(() => Harness.Field<FolderBrowserDialog>(h.Form, "changePathFb").SelectedPath = folder);
            h.ClickAsync("lnkChange");
            if (option != null)
            {
                Harness.Answer("Change download path", option);
            }

            Harness.Answer("Browse For Folder", "OK");
        }

        // "only for future downloads" keeps listed rows in their folder; a later job goes
        // to the new one.
        [Fact]
        public void FutureOnlyKeepsListedRowsAndMovesLaterJobs()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                h.Until(() => h.Text("lblStatus1") == "Downloading", 30);
                var folder = NewFolder(h);
                Change(h, folder, "Change path only for future downloads");
                h.Until(() => Settings.Default.FutureDownloadPath == folder, 10);
                Assert.Equal(h.Folder, h.Form.DownloadFolderPath);
                Harness.Run(() => ((ISingleInstanceEnforcer)h.Form).OnMessageReceived(new MessageEventArgs("1002")));
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "4", 60);
                Assert.True(File.Exists(Path.Combine(h.Folder, "Course-One", "a.bin")));
                Assert.Equal(Harness.Served(31, 131072), Harness.Bytes(Path.Combine(folder, "Later-Course", "d.bin")));
            }
        }

        // "cancel and restart" starts unfinished files again in the new folder and moves
        // finished ones there, removing the emptied old folders.
        [Fact]
        public void RestartMovesFinishedAndRestartsUnfinishedFiles()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                h.Until(() => h.Text("lblStatus2") == "Complete" && h.Text("lblStatus1") == "Downloading", 30);
                var folder = NewFolder(h);
                Change(h, folder, "Cancel and restart all downloads in new location");
                h.Until(() => h.Text("lblLoaderMessage") == "Processing please wait...", 10);
                Assert.Equal(folder, h.Form.DownloadFolderPath);
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "3", 90);
                Assert.Equal(Harness.Served(11, 16777216), Harness.Bytes(Path.Combine(folder, "Course-One", "a.bin")));
                Assert.Equal(Harness.Served(12, 262144), Harness.Bytes(Path.Combine(folder, "Course-One", "b.bin")));
                Assert.Equal(Harness.Served(21, 12582912), Harness.Bytes(Path.Combine(folder, "Course-Two", "c.bin")));
                Assert.False(Directory.Exists(Path.Combine(h.Folder, "Course-One")));
                Assert.False(Directory.Exists(Path.Combine(h.Folder, "Course-Two")));
            }
        }

        // When every file is finished the folder dialog opens directly; the folder in use
        // is refused, another one becomes both paths.
        [Fact]
        public void FinishedListChangesBothPathsButNotToTheSameFolder()
        {
            using (var h = new Harness("queue.json"))
            {
                h.Open();
                h.Until(() => h.Text("lblNoOffilesDownloadedCount") == "3", 60);
                Change(h, h.Folder);
                Assert.Contains("Selected path is same as existing path.Please select a different path.", Harness.Answer("", "OK"));
                var folder = NewFolder(h);
                Change(h, folder);
                // The UI thread sets the two paths one after the other.
                h.Until(() => h.Form.DownloadFolderPath == folder && Settings.Default.FutureDownloadPath == folder, 10);
            }
        }
    }
}
