/*
 * Starts the download manager. It reads customer and version details from the last command-line
 * argument and, when a newer version is offered, lets the user open the update link or decline.
 * Unless the user chose to update, it then gets an auth token and either runs the main form as the
 * first instance or hands the customer id to the instance already running. The shared diagnostic,
 * logger, data and business objects are built first so that the error handlers and the main form
 * can use them. SetDownloadLimit is a separate helper that slows a transfer loop down to a target
 * average byte rate.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using DownLoadManager.Diagnostics;
using DownLoadManager.Common.Constants;
using DownLoadManager.Properties;
using DownLoadManagerBAL;
using DownLoadManagerDAL;
using SingleInstancing;
using System.Web;

namespace DownLoadManager
{
    internal static class Program
    {
        #region Properties

        /// <summary>
        /// Built once by CreateDependencies; the catch blocks below call _diagnosticInstance, and
        /// GetSingleInstanceEnforcer passes these objects on to the main form.
        /// </summary>
        private static Logger _loggerInstance = null;
        private static Diagnostic _diagnosticInstance = null;
        private static BusinessLayer _businessLayerInstance = null;
        private static DataAccess _dataAccessInstance = null;
        private static DownloadPathChangePopup _downloadPathChangePopupInstance = null;
        /// <summary>
        /// Set by GetQueryStringParameters; NewVersion stays null when the argument has fewer than
        /// three pipe-separated parts.
        /// </summary>
        private static string CustomerId { get; set; }
        private static Version NewVersion { get; set; }
        private static Version CurrentVersion { get; set; }
        #endregion

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            SingleInstanceTracker singleInstanceTracker = null;

            string methodName = "Main";
            GenericConstants.BusinessProcessName = methodName;

            try
            {
                // Must run before anything else in the try, since the catch block uses
                // _diagnosticInstance.
                CreateDependencies();
                GenericConstants.Token = string.Empty;
                GetQueryStringParameters();

                CurrentVersion = new Version(Application.ProductVersion);
                var isUpdateAvailable = CheckForUpdate();
                var userHasIndicatedToUpdate = false;

                // The prompt shows only while the saved UpdateRejected setting is 0; declining
                // saves 1, so later launches skip the prompt.
                if (isUpdateAvailable && Settings.Default.UpdateRejected == 0)
                {
                    UpdateMessageBox updateMessageBoxForm = new UpdateMessageBox();
                    updateMessageBoxForm.ShowDialog();
                    userHasIndicatedToUpdate = updateMessageBoxForm.UpdateSelected;

                    if (userHasIndicatedToUpdate)
                    {
                        // The configured address goes through GetValidUrl before it becomes a
                        // browser argument.
                        string updateUrl = GetValidUrl(ConfigurationManager.AppSettings["BlobUrl"]);
                        Process.Start("IExplore.exe", updateUrl);
                        // Application.Exit is called before any Application.Run; with both flags
                        // true the check below fails, so Main goes straight to finally.
                        Application.Exit();
                    }
                    else
                    {
                        Settings.Default.UpdateRejected = 1;
                        Settings.Default.Save();
                    }                    
                }

                if (!isUpdateAvailable || !userHasIndicatedToUpdate)
                {
                    // A token of "0" from GetAuthToken is treated as not authorized.
                    GenericConstants.Token = new BusinessLayer(new DataAccess(new Diagnostic()), new Diagnostic()).GetAuthToken();
                    #region checking authenticated user
                    if (GenericConstants.Token == "0")
                    {
                        string message = "You are not authorized.Please contact support team.";
                        string caption = "Alert";
                        MessageBoxButtons buttons = MessageBoxButtons.OK;
                        MessageBox.Show(message, caption, buttons);
                        Application.Exit();
                        // Returning here still runs finally, where the tracker is still null.
                        return;
                    }
                    #endregion
                    // The delegate builds the main form through GetSingleInstanceEnforcer.
                    singleInstanceTracker = new SingleInstanceTracker("5F6F0AC3-B8A2-78fd-A8CF-45F04E6BDE8F", GetSingleInstanceEnforcer);
                    if (singleInstanceTracker.IsFirstInstance)
                    {
                        // The cast holds because GetSingleInstanceEnforcer returns a
                        // LearningDownloadManager, which is run as the form.
                        Application.Run((Form)singleInstanceTracker.Enforcer);
                    }
                    else
                    {
                        // A later launch passes its customer id to the running instance and then
                        // ends.
                        singleInstanceTracker.SendMessageToFirstInstance(CustomerId);
                    }
                }                
            }
            catch (Exception ex)
            {
                string messageToShow = "ERROR OCCURED: ";
                string titleMessage = ".Please contact support Team.";
                ex.Data[Diagnostic.Methodkey] = methodName;
                _diagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");                    
                // The user sees "ERROR OCCURED: " followed by the exception text and the support
                // suffix.
                MessageBox.Show(messageToShow + ex.Message + titleMessage);
                Application.Exit();
            }
            finally
            {
                if (singleInstanceTracker != null)
                {
                    singleInstanceTracker.Dispose();
                }
            }
        }

        /// <summary>
        /// To retrieve query string parameters
        /// </summary>
        public static void GetQueryStringParameters()
        {
            string methodName = "GetQueryStringParameters";
            try
            {
                // The first element is the program path, so with no extra arguments the last
                // element is that path, which normally has no '=' and sets nothing.
                string[] args = Environment.GetCommandLineArgs();
                if (args.Count() > 0)
                {
                    string lastArgument = args[args.Count() - 1];
                    lastArgument = HttpUtility.UrlDecode(lastArgument);
                    if (!string.IsNullOrEmpty(lastArgument) && lastArgument.Contains("="))
                    {
                        // Only the text after the last '=' is used.
                        string[] decodedArgumentsArr = lastArgument.Split('=');
                        if (decodedArgumentsArr.Count() > 0)
                        {
                            string argument = decodedArgumentsArr[decodedArgumentsArr.Count() - 1];
                            if (argument.Contains('|'))
                            {
                                string[] argumentParams = argument.Split('|');
                                if (argumentParams.Count() > 2)
                                {
                                    string customerId = argumentParams[0];
                                    CustomerId = customerId;
                                    GenericConstants.CustomerId = customerId;
                                    // A part that is not a valid version throws, and the catch
                                    // below logs it and wraps it.
                                    NewVersion = new Version(argumentParams[2]);
                                    GenericConstants.Puid = argumentParams[1];
                                    if (argumentParams.Count() > 3)
                                    {
                                        GenericConstants.Guid = argumentParams[3];
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                _diagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                // Rethrowing lets Main's catch show the error and exit.
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while getting the arguments", methodName), ex);
            }            
        }


        private static ISingleInstanceEnforcer GetSingleInstanceEnforcer()
        {
            return new LearningDownloadManager(_loggerInstance, _diagnosticInstance, _businessLayerInstance, _downloadPathChangePopupInstance);
        }
        private static void CreateDependencies()
        {
            _diagnosticInstance = new Diagnostic();
            _loggerInstance = new Logger(_diagnosticInstance);
            _dataAccessInstance = new DataAccess(_diagnosticInstance);
            _businessLayerInstance = new BusinessLayer(_dataAccessInstance, _diagnosticInstance);
            _downloadPathChangePopupInstance = new DownloadPathChangePopup();
        }

        /// <summary>
        /// Compares the version from the launch argument with this build's ProductVersion; true
        /// only when the offered one is higher.
        /// </summary>
        private static bool CheckForUpdate()
        {
            return NewVersion > CurrentVersion;
        }
        /// <summary>
        /// Builds the result one character at a time through CleanChar; null gives null and an
        /// empty string gives an empty string.
        /// </summary>
        private static string GetValidUrl(string inputString)
        {
            if (inputString == null)
            {
                return null;
            }
            string outputString = "";
            for (int i = 0; i < inputString.Length; i++)
            {
                outputString += CleanChar(inputString[i]);
            }

            return outputString;
        }

        /// <summary>
        /// Keeps digits, letters, codes 123 through 255 and the punctuation listed below, and turns
        /// everything else into '%'. For example, "a\tb" becomes "a%b", because a tab matches no
        /// range and no case.
        /// </summary>
        private static char CleanChar(char aChar)
        {
            // 0 - 9
            for (int i = 48; i < 58; ++i)
            {
                if (aChar == i)
                {
                    return (char)i;
                }
            }

            // 'A' - 'Z'
            for (int i = 65; i < 91; ++i)
            {
                if (aChar == i)
                {
                    return (char)i;
                }
            }

            // 'a' - 'z'
            for (int i = 97; i < 123; ++i)
            {
                if (aChar == i)
                {
                    return (char)i;
                }
            }

            // Other valid characters
            for (int i = 123; i < 256; ++i)
            {
                if (aChar == i)
                {
                    return (char)i;
                }
            }

            switch (aChar)
            {
                case '/':
                    return '/';
                case '.':
                    return '.';
                case '-':
                    return '-';
                case '_':
                    return '_';
                case ' ':
                    return ' ';
                case '%':
                    return '%';
                case '!':
                    return '!';
                case '@':
                    return '@';
                case '#':
                    return '#';
                case '$':
                    return '$';
                case '\\':
                    return '\\';
                case '^':
                    return '^';
                case '&':
                    return '&';
                case '*':
                    return '*';
                case '(':
                    return '(';
                case ')':
                    return ')';
                case '+':
                    return '+';
                case '=':
                    return '=';
                case '|':
                    return '|';
                case '{':
                    return '{';
                case '}':
                    return '}';
                case '[':
                    return '[';
                case ']':
                    return ']';
                case ':':
                    return ':';
                case ';':
                    return ';';
                case '<':
                    return '<';
                case '>':
                    return '>';
                case ',':
                    return ',';
                case '`':
                    return '`';
                case '~':
                    return '~';
                case '?':
                    return '?';
                case '"':
                    return '"';
                case '\'':
                    return '\'';
                // This also covers control characters and any character above code 255.
                default:
                    return '%';
            }
        }
    }

    /// <summary>
    /// Caps the average transfer rate: the caller reports each chunk to SetSpeedLimit, which sleeps
    /// when the bytes counted since Start come in faster than MaximumBytesPerSecond.
    /// </summary>
    public class SetDownloadLimit
    {
        public long CurrentMilliseconds
        {
            get
            {
                // Milliseconds from the system's high-resolution timer, a long that does not
                // wrap as the int Environment.TickCount does after about 25 days.
                return Stopwatch.GetTimestamp() / (Stopwatch.Frequency / 1000);
            }
        }

        public long MaximumBytesPerSecond;
        /// <summary>
        /// Bytes counted since Start, the millisecond timestamp at which the current measuring
        /// window began.
        /// </summary>
        public long ByteCount;
        public long Start;

        public SetDownloadLimit(long maximumBytesPerSecond)
        {
            MaximumBytesPerSecond = maximumBytesPerSecond;
            Start = CurrentMilliseconds;
            ByteCount = 0;
        }

        public void SetSpeedLimit(int bufferSizeInBytes)
        {
            // A limit of zero or less turns throttling off, and empty chunks are not counted.
            if (MaximumBytesPerSecond <= 0 || bufferSizeInBytes <= 0)
            {
                return;
            }

            ByteCount += bufferSizeInBytes;
            long span = CurrentMilliseconds - Start;

            // A span of 0 is skipped, which avoids dividing by zero. For example, with a limit of
            // 100000 and 50000 bytes after 200 ms, the rate is 50000*1000/200 = 250000, which is
            // over the limit.
            if (span > 0 && ByteCount * 1000 / span > MaximumBytesPerSecond)
            {
                // This is the time the counted bytes should have taken at the limit minus the time
                // already spent; in the example above, 500 - 200 = 300 ms.
                int sleepTime = (int)(ByteCount * 1000 / MaximumBytesPerSecond - span);

                // Delays of one millisecond or less are not worth a sleep.
                if (sleepTime > 1)
                {
                    try
                    {
                        Thread.Sleep(sleepTime);
                    }
                    catch (ThreadAbortException)
                    {
                        // Don't care if it's aborted
                    }

                    // After sleeping, the window restarts only if more than a second has passed;
                    // otherwise counting carries on against the same Start.
                    Reset();
                }
            }
        }

        public void Reset()
        {
            // The window restarts only after more than one second, so the average is always taken
            // over at least that long; after the 300 ms sleep in the example, 500 ms have passed
            // and the counts are kept.
            if (CurrentMilliseconds - Start > 1000)
            {
                ByteCount = 0;
                Start = CurrentMilliseconds;
            }
        }
    }
}
