/*
 * Drives the download manager's main form from tests. A static, hidden control owns an STA thread
 * running a message loop, and every call that touches the UI is marshalled to that thread through
 * Invoke. Each Harness kills the previous Python API stub and starts a fresh one on port 5090 with
 * its own data file and log. It waits until the port accepts connections and then creates an empty
 * download folder. Open stores that folder in the settings and builds the form. Click, Until and
 * Answer act on the form and observe it. Dispose waits for running downloads to end before
 * disposing the form.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DownLoadManager;
using DownLoadManager.Diagnostics;
using DownLoadManager.Properties;
using DownLoadManagerBAL;
using DownLoadManagerDAL;

namespace Tests
{
    /// <summary>
    /// One UI thread for the whole run, a stand-in API started per test with its own data, and
    /// the main form built as Program builds it.
    /// </summary>
    public sealed class Harness : IDisposable
    {
        /// <summary>
        /// Set by the static initializer, so the UI thread starts the first time Harness is used,
        /// and the static constructor does not return until the control has a handle.
        /// </summary>
        private static readonly Control context = StartUiThread();
        /// <summary>
        /// One stub process for the whole domain, because every stub listens on the same port 5090.
        /// </summary>
        private static Process server;

        /// <summary>
        /// Four directories up from the test output folder; the stub script is looked up under its
        /// stubs folder.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        /// <summary>
        /// A GUID in "N" format (32 hex digits, no dashes) keeps each test's download folder apart.
        /// </summary>
        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "ldm-tests", Guid.NewGuid().ToString("N"));

        /// <summary>
        /// GetTempFileName creates the empty file, so StubLog can read it even before the stub
        /// writes anything.
        /// </summary>
        public string Log { get; } = Path.GetTempFileName();

        public LearningDownloadManager Form { get; private set; }

        public Harness(string data)
        {
            // The new stub could not bind port 5090 while the old one still holds it, so the old
            // one must be killed and fully exited first.
            if (server != null && !server.HasExited)
            {
                server.Kill();
                server.WaitForExit();
            }

            // Paths are quoted so that spaces survive. Standard output is redirected and drained
            // by BeginOutputReadLine, so the stub cannot block on a full pipe.
            server = Process.Start(new ProcessStartInfo("python3", $"\"{Path.Combine(Root, "stubs", "api_stub.py")}\" --port 5090 --data \"{Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", data)}\" --log \"{Log}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            server.BeginOutputReadLine();
            // Readiness test: a connection is opened and closed at once, and a SocketException
            // means the stub is not listening yet. The check is retried every 200 ms for up to 10
            // s.
            WaitFor(() => { try { new TcpClient("127.0.0.1", 5090).Close(); return true; } catch (SocketException) { return false; } }, 10);
            Directory.CreateDirectory(Folder);
        }

        /// <summary>
        /// Builds the form with the shared dependencies, as Program's CreateDependencies does.
        /// </summary>
        public LearningDownloadManager Open(Action<LearningDownloadManager> beforeFirstDownload = null)
        {
            // Saved before the form is constructed, so the setting is already in place when the
            // form is built.
            Settings.Default.FutureDownloadPath = Folder;
            Settings.Default.Save();
            // Built on the UI thread so that the form's handle belongs to the thread pumping
            // messages.
            Form = Run(() =>
            {
                var diagnostic = new Diagnostic();
                // A single Diagnostic instance is shared by the logger, the form, the business
                // layer and the data access.
                var form = new LearningDownloadManager(new Logger(diagnostic), diagnostic, new BusinessLayer(new DataAccess(diagnostic), diagnostic), new DownloadPathChangePopup());
                // Runs on the UI thread right after construction and before Form is assigned.
                beforeFirstDownload?.Invoke(form);
                return form;
            });
            return Form;
        }

        /// <summary>
        /// Control.Invoke blocks the caller until the delegate has run on the UI thread and
        /// rethrows its exceptions. Called from the UI thread itself, it runs the delegate inline,
        /// which is why Find can be nested inside Run.
        /// </summary>
        public static T Run<T>(Func<T> func) => (T)context.Invoke(func);

        public static void Run(Action action) => context.Invoke(action);

        public static void WaitFor(Func<bool> condition, int seconds)
        {
            // The condition is checked before any sleep, so a condition that is already true
            // returns at once. Otherwise it is polled every 200 ms; with 10 seconds that is about
            // 50 checks before the TimeoutException.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                {
                    throw new TimeoutException("condition not met in " + seconds + " s");
                }

                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// WaitFor, with every row's status and comment and the stand-in's log on a timeout.
        /// </summary>
        public void Until(Func<bool> condition, int seconds)
        {
            try
            {
                WaitFor(condition, seconds);
            }
            catch (TimeoutException)
            {
                // Looks up lblStatus0 to lblStatus7, skips numbers with no such label and joins
                // the rest as "name=text", for example "lblStatus0=Done; lblStatus1=Failed".
                var rows = Run(() => string.Join("; ", Enumerable.Range(0, 8).Select(i => Form.Controls.Find("lblStatus" + i, true)).Where(c => c.Length > 0).Select(c => c[0].Name + "=" + c[0].Text)));
                throw new TimeoutException(rows + "\n" + StubLog());
            }
        }

        /// <summary>
        /// Searches all nested controls and throws IndexOutOfRangeException when no control has
        /// that name.
        /// </summary>
        public Control Find(string name) => Run(() => Form.Controls.Find(name, true)[0]);

        public string Text(string name) => Run(() => Find(name).Text);

        /// <summary>
        /// The row's transfer has begun and not yet ended.
        /// </summary>
        public bool Running(string row) => Text("lblPercent" + row) is string p && p.EndsWith("%") && p != "100%" && p != "0%";

        /// <summary>
        /// Clicks as the user does, through the control's own click handlers.
        /// </summary>
        public void Click(string name)
        {
            // Resolved before the click delegate runs; Find does its own marshalling.
            var control = Find(name);
            Run(() =>
            {
                if (control is LinkLabel link)
                {
                    // Calling the protected OnLinkClicked raises the LinkClicked handlers for the
                    // label's first link. It fails on a label with no links.
                    typeof(LinkLabel).GetMethod("OnLinkClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(link, new object[] { new LinkLabelLinkClickedEventArgs(link.Links[0]) });
                }
                else
                {
                    // The protected OnClick raises the Click handlers for any control type, not
                    // only buttons.
                    typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
                }
            });
        }

        /// <summary>
        /// Clicks later, for a click that opens a modal dialog.
        /// </summary>
        public void ClickAsync(string name)
        {
            // A handler that shows a modal dialog keeps Invoke blocked until the dialog closes.
            // Clicking on a background thread frees the test to call Answer, and the thread does
            // not keep the process alive.
            new Thread(() => Click(name)) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Waits for an open window with this title, presses its button with this text and gives
        /// back the window's text.
        /// </summary>
        public static string Answer(string title, string button, int seconds = 20)
        {
            Form dialog = null;
            // The assignment inside the condition keeps the matched window; only a visible form
            // with exactly this title counts.
            WaitFor(() => (dialog = Run(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == title && f.Visible))) != null, seconds);
            return (string)dialog.Invoke(new Func<string>(() =>
            {
                var fields = dialog.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => f.FieldType == typeof(string));
                // The text is gathered from every nested control plus the string fields declared
                // on the dialog's own type. It is read before the click, because the click may
                // close the dialog.
                var text = string.Join("\n", AllControls(dialog).Select(c => c.Text).Concat(fields.Select(f => (string)f.GetValue(dialog))));
                // First throws when no button has exactly this text.
                AllControls(dialog).OfType<Button>().First(b => b.Text == button).PerformClick();
                return text;
            }));
        }

        /// <summary>
        /// Reads a private instance field by name; a wrong name makes GetField return null and this
        /// call throw.
        /// </summary>
        public static T Field<T>(object target, string name) => (T)target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);

        public string StubLog() => File.ReadAllText(Log);

        /// <summary>
        /// The file's bytes once its writer has closed it.
        /// </summary>
        public static byte[] Bytes(string path)
        {
            byte[] bytes = null;
            // FileNotFoundException is also an IOException, so a file that does not exist yet is
            // retried too, for up to 10 s.
            WaitFor(() => { try { bytes = File.ReadAllBytes(path); return true; } catch (IOException) { return false; } }, 10);
            return bytes;
        }

        public static byte[] Served(int fileId, int size)
        {
            var bytes = new byte[size];
            for (int i = 0; i < size; i++)
            {
                // The byte at i is (i*7 + fileId) mod 251, so every byte is 0 to 250; for fileId
                // 3, byte 40 is (280+3) mod 251 = 32. The long keeps i*7 from overflowing for
                // large sizes.
                bytes[i] = (byte)(((long)i * 7 + fileId) % 251);
            }

            return bytes;
        }

        public void Dispose()
        {
            // Nothing to do when Open was never called or the form is already disposed.
            if (Form != null && !Form.IsDisposed)
            {
                // A download still reading when the run ends keeps Mono from unloading the domain.
                WaitFor(() => Field<System.Collections.Concurrent.ConcurrentQueue<DownLoadManagerEntities.Download>>(Form, "_downloadConcurrentQueue").All(d => !d.IsThreadRunning), 60);
                // The tray icon, reached through its private field, is hidden, then the form is
                // hidden and disposed, all on the UI thread that owns them.
                Run(() =>
                {
                    Field<NotifyIcon>(Form, "notifyIcon1").Visible = false;
                    Form.Hide();
                    Form.Dispose();
                });
            }
        }

        /// <summary>
        /// Depth-first, each parent before its children.
        /// </summary>
        private static System.Collections.Generic.IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (var inner in AllControls(c))
                {
                    yield return inner;
                }
            }
        }

        private static Control StartUiThread()
        {
            var channel = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationInsights.config");
            // Points the telemetry endpoint at the stub's port 5090 instead of 5089, once per
            // domain; if the file was already rewritten, Replace changes nothing.
            File.WriteAllText(channel, File.ReadAllText(channel).Replace("127.0.0.1:5089", "127.0.0.1:5090"));
            Control control = null;
            var ready = new ManualResetEvent(false);
            var thread = new Thread(() =>
            {
                control = new Control();
                control.CreateControl();
                // Reading Handle forces the window handle to exist on this thread, and Invoke
                // needs that handle.
                var handle = control.Handle;
                ready.Set();
                // A message loop with no form, which runs until ExitThread.
                Application.Run();
            }) { IsBackground = true };
            // WinForms needs a single-threaded apartment, and the apartment must be set before
            // Start.
            thread.SetApartmentState(ApartmentState.STA);
            // On unload, the stub is killed, then the UI thread collects garbage, runs finalizers
            // and ends its loop; the unload waits at most 3 s for that.
            AppDomain.CurrentDomain.DomainUnload += (sender, e) =>
            {
                server?.Kill();
                context.BeginInvoke(new Action(() =>
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    Application.ExitThread();
                })).AsyncWaitHandle.WaitOne(3000);
            };
            thread.Start();
            ready.WaitOne();
            return control;
        }
    }
}
