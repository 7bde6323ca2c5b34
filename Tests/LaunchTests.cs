using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The program as a user starts it: DownLoadManager.exe with a launch link, in its own home
    /// folder, its config pointed at the tests' stand-in, the browser stand-in on the PATH;
    /// windows are answered with xdotool.
    /// </summary>
    [Collection("form")]
    public class LaunchTests : IDisposable
    {
        private readonly System.Collections.Generic.List<Process> launched = new System.Collections.Generic.List<Process>();

        private readonly string home = Path.Combine(Path.GetTempPath(), "ldm-home-" + Guid.NewGuid().ToString("N"));
        private readonly string exe;

        public LaunchTests()
        {
            var bin = Path.Combine(home, "bin");
            Directory.CreateDirectory(bin);
            var source = Path.Combine(Harness.Root, "DownLoadManager", "bin", "Debug", "net48");
            foreach (var file in Directory.GetFiles(source))
            {
                File.Copy(file, Path.Combine(bin, Path.GetFileName(file)), true);
            }

            exe = Path.Combine(bin, "DownLoadManager.exe");
            File.WriteAllText(exe + ".config", File.ReadAllText(exe + ".config").Replace("127.0.0.1:5089/api", "127.0.0.1:5090/api"));
        }

        private Process Launch(string data)
        {
            var info = new ProcessStartInfo("mono", $"\"{exe}\" \"ldm:launch?data={data}\"") { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables.Remove("XDG_DATA_HOME");
            info.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            info.EnvironmentVariables["LDM_BROWSER_LOG"] = Path.Combine(home, "browser.log");
            info.EnvironmentVariables["PATH"] = Path.Combine(Harness.Root, "stubs", "browser") + ":" + Environment.GetEnvironmentVariable("PATH");
            var process = Process.Start(info);
            launched.Add(process);
            return process;
        }

        public void Dispose()
        {
            foreach (var process in launched.Where(p => !p.HasExited))
            {
                process.Kill();
            }
        }

        private static string Xdotool(string args)
        {
            var p = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = p.StandardOutput.ReadToEnd();
            p.WaitForExit();
            return output.Trim();
        }

        /// <summary>
        /// Waits for a window with exactly this title and sends it a key.
        /// </summary>
        private static void Press(string title, string key)
        {
            string id = null;
            Harness.WaitFor(() => (id = Xdotool($"search --onlyvisible --name \"^{title}$\"").Split('\n').LastOrDefault()) != "", 30);
            Xdotool($"windowactivate --sync {id} key --clearmodifiers {key}");
        }

        // An unknown customer is refused and the program ends.
        [Fact]
        public void UnknownCustomerIsRefused()
        {
            using (var h = new Harness("queue.json"))
            {
                var program = Launch("999|puid|1.0.0.0|guid");
                Press("Alert", "Return");
                Assert.True(program.WaitForExit(20000));
                Assert.Contains("GetAuthToken?customerId=999&puID=puid -> 200 \"0\"", h.StubLog());
                Assert.DoesNotContain("GetContainerById", h.StubLog());
            }
        }

        // A newer version is offered; Update opens BlobUrl in the browser and
        // ends; Later is remembered and the window opens; on this first run the folder dialog's
        // Cancel gives ~/Downloads; a second launch hands its customer to the running window,
        // whose rows go to the future-downloads folder; a clean close resets the refusal.
        [Fact]
        public void UpdateOfferThenSecondLaunchHandsOverItsCustomer()
        {
            using (var h = new Harness("queue.json"))
            {
                var first = Launch("0|puid|9.0.0.0|guid");
                Press("Learning Download Manager", "Return");
                Assert.True(first.WaitForExit(20000));
                Assert.Contains("IExplore.exe http://127.0.0.1:5089/setup/LearningDownloadManagerSetup.msi", File.ReadAllText(Path.Combine(home, "browser.log")));
                Assert.DoesNotContain("GetAuthToken", h.StubLog());

                var running = Launch("0|puid|9.0.0.0|guid");
                Press("Learning Download Manager", "Escape");
                Press("Browse For Folder", "Escape");
                var downloads = Path.Combine(home, "Downloads");
                Harness.WaitFor(() => File.Exists(Path.Combine(downloads, "Course-One", "a.bin")), 30);

                var second = Launch("1002|puid|9.0.0.0|guid");
                Assert.True(second.WaitForExit(20000));
                Assert.False(running.HasExited);
                Harness.WaitFor(() => h.StubLog().Contains("GetContainerById?customerId=1002&isFirst=False"), 20);
                // Every file, a.bin too, must be complete, or the close below only minimizes the window.
                Harness.WaitFor(() => new[] { 11, 21, 31 }.All(id => h.StubLog().Contains("Complete%20Successfully&downloadFileId=" + id + "&")), 60);
                Assert.Equal(Harness.Served(31, 131072), Harness.Bytes(Path.Combine(downloads, "Later-Course", "d.bin")));
                var settings = Directory.GetFiles(home, "user.config", SearchOption.AllDirectories).Single();
                Assert.Contains("<value>1</value>", File.ReadAllText(settings));

                System.Threading.Thread.Sleep(2000);
                Press("Download Manager", "alt+F4");
                Harness.WaitFor(() => h.StubLog().Contains("DeleteFilesByCustomerID?customerID=0"), 20);
                Harness.WaitFor(() => Xdotool("search --onlyvisible --name \"^Download Manager$\"") == "", 20);
                Harness.WaitFor(() => File.ReadAllText(settings).Contains("<value>0</value>"), 10);
            }
        }
    }
}
