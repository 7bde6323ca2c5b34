/*
 * Shows a customer's containers and files as rows of runtime controls and downloads the files over
 * HTTP on background tasks. StartDownLoad builds each row and a matching Download record in a
 * shared concurrent queue. StartBulkDownLoad then starts a first batch and an endless monitor task
 * that launches one eligible file whenever fewer than the configured number are running.
 * DownloadFile streams each response to disk chunk by chunk, reads the StopFlag and IsPause flags
 * that UI handlers set, and reports back through Invoke. A later launch sends its customer id as a
 * message, and StartDownLoadSecondInstance appends rows to the same queue.
 */
using DownLoadManager.Diagnostics;
using DownLoadManager.Properties;
using DownLoadManagerBAL;
using DownLoadManagerEntities;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows.Forms;
using DownLoadManager.Common.Constants;
using SingleInstancing;

namespace DownLoadManager
{
    /// <summary>
    /// The main form and its scheduler. Every row of the list is built at runtime, and later code
    /// finds a row's controls by name through Controls.Find(name, true)[0], which throws
    /// IndexOutOfRangeException when no control has that name. Each file or container is held in a
    /// Download record in _downloadConcurrentQueue. These records are changed both on the UI thread
    /// and on worker tasks, and worker tasks reach controls only through Invoke.
    /// </summary>
    public class LearningDownloadManager : Form, ISingleInstanceEnforcer
    {
        #region Constructor

        /// <summary>
        /// The attribute only excludes the constructor from coverage measurement. The order of the
        /// body matters. PartnerId is parsed before it is used. The settings list is loaded before
        /// StartDownLoad, because StartBulkDownLoad and DownloadFile look up keys in it.
        /// SetDefaultFolderPath fixes DownloadFolderPath before StartDownLoad builds every target
        /// path from it.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public LearningDownloadManager(ILogger loggerInstance, IDiagnostic diagnosticInstance, IBusinessLayer businessLayerInstance, DownloadPathChangePopup pathChangePopup)
        {
            // GenericConstants.BusinessProcessName is a static value that DownloadFile,
            // StartDownLoad and StartDownLoadSecondInstance overwrite with their own names, so it
            // holds whichever of them set it last.
            GenericConstants.BusinessProcessName = "LearningDownloadManagerConstructor";
            LoggerInstance = loggerInstance;
            DiagnosticInstance = diagnosticInstance;
            businessLayer = businessLayerInstance;
            _pathChangePopup = pathChangePopup;
            // AppSettings returns null for a missing key, and Convert.ToInt32 turns null into 0.
            // Text that is not a whole number throws FormatException here, before
            // InitializeComponent runs. The value is the font size of the runtime labels.
            LabelSize = Convert.ToInt32(ConfigurationManager.AppSettings["LabelSize"]);

            //init
            InitializeComponent();
            // ChangeOption and IsPathChanged are read by UpdatePath and SetNewFolderPath. They
            // start empty and false, so a path change without the popup goes through the branch
            // that sets both paths.
            ChangeOption = string.Empty;
            IsPathChanged = false;
            // Reads the partner id from the last command-line argument. If that argument has no
            // '=' or no '|' separated value, PartnerId stays null.
            GetQueryStringParameters();
            // A missing id falls back to "0", which StartDownLoad then passes to the business
            // layer as the customer id.
            if (string.IsNullOrEmpty(PartnerId))
            {
                PartnerId = "0";
            }
            // The bar shows the average percent of the countable files, so its range is 0 to 100.
            // UpdateProgressBar writes Value after every chunk.
            PercentProgressBar.Value = 0;
            PercentProgressBar.Minimum = 0;
            PercentProgressBar.Maximum = 100;
            // The window is shown before the settings are read and before SetDefaultFolderPath can
            // open its folder dialog on a first run.
            Show();

            // Keys looked up in this list later are DownloadLimit, NoOfConcurentDownloads,
            // MaxNetworkConnections and RetryAllFailedCount. A missing key makes those lookups
            // throw.
            ldmSettingsList = GetLdmSettings();
            // Must run before StartDownLoad, which combines DownloadFolderPath with each content
            // folder name to get every file's target path.
            SetDefaultFolderPath();

            // Runs on the UI thread. It builds the header and rows, fills the queue, starts the
            // worker and monitor tasks, and returns while they keep running.
            StartDownLoad(PartnerId);
            // These properties apply to the whole ToolTip instance, so they also cover the item
            // tooltips that StartDownLoad registered just before.
            toolTipDownloadItem.IsBalloon = true;
            toolTipDownloadItem.ShowAlways = true;
        }

        #endregion Constructor

        #region Delegates

        /// <summary>
        /// Signature for DownloadComplete, so a worker task can run it on the UI thread through
        /// Invoke.
        /// </summary>
        private delegate void DownloadCompleteDel(Download download);

        /// <summary>
        /// Signature for parameterless UI methods such as UpdateFileCounts, ShowClearDownload and
        /// DisableControls, and for the lambda that hides the Clear button.
        /// </summary>
        private delegate void EnableControlsCallBack();

        /// <summary>
        /// Wraps each UI method that takes a single Download: EnablePauseButtonOnResume,
        /// ChangeControlsOnRestartDownload, DisableControlsOnCompleteDownload and
        /// ChangeControlsOnSingleCancelClick.
        /// </summary>
        private delegate void EnablePauseButton(Download downloadPause);

        /// <summary>
        /// Signature for HideLoaderMessage, which DownloadFile invokes from its worker task at the
        /// start of every run.
        /// </summary>
        private delegate void HideLoaderDelegate();

        /// <summary>
        /// Used in OnMessageReceived to run the same message handling either through Invoke or
        /// directly.
        /// </summary>
        private delegate void OnMessageReceivedInvoker(MessageEventArgs e);

        /// <summary>
        /// Signature for ShowLoaderMessage, which SetNewFolderPath invokes with the loader text.
        /// </summary>
        private delegate void ShowLoaderDelegate(string loaderMessage);

        /// <summary>
        /// Shared by UpdateStatusMsg and UpdateErrorMsg, which both take a control name, a text and
        /// a Download. Every Invoke in this form passes all three arguments.
        /// </summary>
        private delegate void StatusMsg(string progressMsg, string statusMessage, Download download = null);

        /// <summary>
        /// Carries the cumulative byte count, the full file size and the record from the worker
        /// loop to UpdateProgress on the UI thread.
        /// </summary>
        private delegate void UpdateProgressCallback(long bytesRead, long totalBytes, Download download);

        /// <summary>
        /// Signature for VisibleRetryDownloadFile, invoked from the failure handling on a worker
        /// task.
        /// </summary>
        private delegate void VisibleRetryDownload(Download download);

        #endregion Delegates

        #region Property

        /// <summary>
        /// File process is completed
        /// </summary>
        private bool IsCountSame { get; set; }

        /// <summary>
        /// The monitor task is running
        /// </summary>
        private bool IsMonitorStarted { get; set; }

        /// <summary>
        /// Download folder path
        /// </summary>
        public string DownloadFolderPath
        {
            // Backed by the user settings store. Every read goes back to Settings.Default, so code
            // on any thread sees the last saved path. ToString throws NullReferenceException if
            // the stored value is null.
            get
            {
                return Settings.Default["CurrentDownloadPath"].ToString();
            }
            set
            {
                Settings.Default["CurrentDownloadPath"] = value;
                // Each assignment is saved at once, so a path set during this run is the one read
                // at the next start.
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Partner id
        /// </summary>
        public string PartnerId { get; set; }

        /// <summary>
        /// Drow Down change Option
        /// </summary>
        private string ChangeOption { get; set; }

        /// <summary>
        /// Path used for future downloads
        /// </summary>
        public static string FutureDownloadPath
        {
            // Where rows added by StartDownLoadSecondInstance are saved, and the value
            // SetDefaultFolderPath copies into DownloadFolderPath at the next start. It can differ
            // from DownloadFolderPath after a change made only for future downloads.
            get
            {
                return Settings.Default["FutureDownloadPath"].ToString();
            }
            set
            {
                // Static like its backing store, so every instance shares one value. Each
                // assignment is saved immediately.
                Settings.Default["FutureDownloadPath"] = value;
                Settings.Default.Save();
            }
        }

        /// <summary>
        /// Path is changed.
        /// </summary>
        private bool IsPathChanged { get; set; }

        /// <summary>
        /// Label Size.
        /// </summary>
        public int LabelSize { get; set; }

        #endregion Property

        #region Global Variables

        /// <summary>
        /// Current download path as shown to the user
        /// </summary>
        private static string _currentDownloadPathToShow;

        /// <summary>
        /// LDM settings
        /// </summary>
        private List<DownloadSettings> ldmSettingsList;

        /// <summary>
        /// Logger
        /// </summary>
        private ILogger LoggerInstance;

        /// <summary>
        /// Business layer
        /// </summary>
        private IBusinessLayer businessLayer;

        /// <summary>
        /// Diagnostic
        /// </summary>
        private IDiagnostic DiagnosticInstance;

        /// <summary>
        /// Path change popup
        /// </summary>
        private DownloadPathChangePopup _pathChangePopup;

        /// <summary>
        /// all file in cola format
        /// </summary>
        private ConcurrentQueue<Download> _downloadConcurrentQueue = new ConcurrentQueue<Download>();

        /// <summary>
        /// Tool tip for download items
        /// </summary>
        private readonly ToolTip toolTipDownloadItem = new ToolTip();

        /// <summary>
        /// Font name
        /// </summary>
        private string font = "Segoe UI";

        /// <summary>
        /// Maximum Count
        /// </summary>
        private int maxRetryCount = Convert.ToInt32(ConfigurationManager.AppSettings["MaxRetryCount"]);

        #endregion Global Variables

        #region Controls

        /// <summary>
        /// Container for designer components. notifyIcon1 and toolTip are created inside it, so
        /// Dispose releases them through it.
        /// </summary>
        private IContainer components;
        private NotifyIcon notifyIcon1;
        /// <summary>
        /// Shows the rounded average percent of the files that were not stopped, as
        /// UpdateProgressBar computes it.
        /// </summary>
        private ProgressBar PercentProgressBar;
        /// <summary>
        /// Checked by the designer. While it is checked, DownloadFile truncates an existing target
        /// file without asking. When it is unchecked, the worker asks whether to overwrite or to
        /// save a numbered copy.
        /// </summary>
        private CheckBox chkOverrideAllDownloads;
        private Button btnPauseAll;
        private Button btnCancelAll;
        private BackgroundWorker backgroundWorker1;
        /// <summary>
        /// Holds every runtime row control. Rows are found later by name through a recursive
        /// Controls.Find, and ClearDownloads disposes them all.
        /// </summary>
        private Panel downloadPanel;
        /// <summary>
        /// Shown only from SetDefaultFolderPath, and only when no future path has been saved yet.
        /// </summary>
        private FolderBrowserDialog getDefaultFolderPath;
        private Panel panelDownloadpath;
        private LinkLabel lnkChange;
        private Label lblCurrentPath;
        private Label lblDownloadPath;
        private Label lblCurrentTransfers;
        private Label lblOverAllProgress;
        private Label lblCopying;
        /// <summary>
        /// Loader panel holding pbLoader and lblLoaderMessage. ShowLoaderMessage makes it visible,
        /// and HideLoaderMessage hides it at the start of every DownloadFile.
        /// </summary>
        private Panel pnlCopy;
        private PictureBox pbLoader;
        private Label lblLoaderMessage;
        /// <summary>
        /// Shown by SetNewFolderPath for every path change, whether it comes from the popup or not.
        /// </summary>
        private FolderBrowserDialog changePathFb;
        /// <summary>
        /// Holds the fixed column headers built in StartDownLoad. ClearDownloads leaves it
        /// untouched.
        /// </summary>
        private Panel HeaderPanel;
        /// <summary>
        /// Placed at almost the same spot as btnPauseAll and hidden by the designer. PauseAll,
        /// ResumeAll and the other handlers swap the two so that only one shows.
        /// </summary>
        private Button btnResumeAll;
        /// <summary>
        /// Made visible by VisibleRetryDownloadFile when more files carry RetryFlag than the
        /// RetryAllFailedCount setting allows, and hidden by ClearDownloads.
        /// </summary>
        private Button btnRestartFailureDownload;
        private ToolTip toolTip;
        /// <summary>
        /// Hidden while downloads run. ShowClearDownload shows it once every file is processed, and
        /// StopAllDownloads shows it as well. ClearDownloads, DownloadFile and
        /// StartDownLoadSecondInstance hide it again.
        /// </summary>
        private Button btnClearDownloadlistfromlist;
        private Label TotalNoOfFilesinQueue;
        private Label lblNoofFilesDownloaded;
        private Label lblNoOffilesRemaining;
        /// <summary>
        /// The three count labels are written only by UpdateFileCounts and are reset to "0" by
        /// ClearDownloads.
        /// </summary>
        private Label lblTotalNoOffilesinQueueCount;
        private Label lblNoOffilesDownloadedCount;
        private Label lblNooffilesRemainingCount;
        private Label lblWait;

        #endregion Controls

        #region Events

        #region Cancel And Pause Events

        #region Buttons Although Download Runs

        /// <summary>
        /// To Cancel All the Downloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancelAll_Click(object sender, EventArgs e)
        {
            // Greys Pause All and Resume All first, so no pause or resume can be clicked while the
            // stop flags are being set.
            DisablePauseResume();
            btnCancelAll.Enabled = false;
            // #D2D2D2 is the grey used for every disabled button in this form. #494949 restores
            // the active colour, the same 73,73,73 the designer sets.
            btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
            // StopAllDownloads only sets flags and swaps controls. Each running worker reads
            // StopFlag after its current chunk, then deletes its own partial file and folder.
            StopAllDownloads();
            //Once the user cancels the download all the downloaded files will be deleted.
            businessLayer.DeleteFilesByCustomerId(this.PartnerId);
        }

        /// <summary>
        /// To Pause Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPause_Click(object sender, EventArgs e)
        {
            // The sender is a per-row button created in StartDownLoad. PauseDownload matches its
            // Name against each record's PauseId.
            Button downloadFilePauseBtn = (Button)sender;
            PauseDownload(downloadFilePauseBtn);
        }

        /// <summary>
        /// To Resume Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResume_Click(object sender, EventArgs e)
        {
            // ResumeDownLoad matches this button's Name against each record's ResumeId.
            Button downloadFileResumeBtn = (Button)sender;
            ResumeDownLoad(downloadFileResumeBtn);
        }

        /// <summary>
        /// To Stop Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStop_Click(object sender, EventArgs e)
        {
            // StopDownLoad matches this button's Name against each record's StopId.
            Button downloadFileCloseBtn = (Button)sender;
            StopDownLoad(downloadFileCloseBtn);
        }

        /// <summary>
        /// To Pause All Downloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnPauseAll_Click(object sender, EventArgs e)
        {
            PauseAll();
        }

        /// <summary>
        /// To Resume All Downloads
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnResumeAll_Click(object sender, EventArgs e)
        {
            ResumeAll();
        }
        #endregion

        #region Form Closing And Tray

        /// <summary>
        /// When all files are processed the form closes, otherwise it is minimized.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LearningDownloadManager_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Closing is allowed only when GetFileProcessedStatus finds every file complete,
            // cancelled or failed, which includes an empty queue. The UpdateRejected setting is
            // reset and saved before the partner's entries are deleted through the business layer.
            if (GetFileProcessedStatus())
            {
                Settings.Default.UpdateRejected = 0;
                Settings.Default.Save();
                businessLayer.DeleteFilesByCustomerId(this.PartnerId);
                e.Cancel = false;
                return;
            }
            // Otherwise the close is cancelled for every CloseReason, since the reason is not
            // checked. The window is minimized while the tasks keep downloading.
            e.Cancel = true;
            WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// To restore the window from the tray
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void notifyIcon_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            // Wired to both the tray icon and the form's own MouseDoubleClick. It restores the
            // window and hides the tray icon, which WindowsNotification shows again.
            Show();
            WindowState = FormWindowState.Normal;
            notifyIcon1.Visible = false;
        }

        #endregion

        #region Buttons At The Container Levels

        /// <summary>
        /// To Pause The Downloads at the container level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnPauseContainer_Click(object sender, EventArgs e)
        {
            // Container buttons are named by ParentId, so the handler recovers the id from the
            // button name.
            Button pauseContainerBtn = (Button)sender;
            PauseDownloadforContainerLevel(pauseContainerBtn);
        }

        /// <summary>
        /// To Resume Downloads at the container level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnResumeContainer_Click(object sender, EventArgs e)
        {
            Button resumeContainerbtn = (Button)sender;
            ResumeDownloadforContainerLevel(resumeContainerbtn);
        }

        /// <summary>
        /// To Stop Downloads at the container level
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnStopContainer_Click(object sender, EventArgs e)
        {
            Button sb = (Button)sender;

            // Stops every unfinished entry of the container and asks the business layer to delete
            // the container's entries.
            StopDownloadforContainerLevel(sb);
        }

        #endregion
        #endregion

        #region Label Click

        /// <summary>
        /// When some download is in progress and user want to change the location.
        /// Here either downloads run in second instance process or already existing files is alerdy being downloded are there.
        /// So here we only change future download path.
        /// if path is changed in popup then update.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lnkChange_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            //Some file Completely Downloaded Or Some In Progress: Change ponly for future download.
            if (!GetFileProcessedStatus())
            {
                //Show Popup

                _pathChangePopup = new DownloadPathChangePopup();
                // IsPathChanged is cleared before the modal ShowDialog, which blocks until the
                // popup closes.
                _pathChangePopup.IsPathChanged = false;
                _pathChangePopup.ShowDialog();

                // Nothing changes unless the popup reports a change and an option was chosen.
                // Closing it any other way leaves both paths as they were.
                if (_pathChangePopup.IsPathChanged && _pathChangePopup.SelectedOption != null)
                {
                    UpdatePath(_pathChangePopup.SelectedOption, _pathChangePopup.IsPathChanged);
                }
            }
            else
            {
                //this opetion is due to many duplication check
                ChangeOption = "Change path only for future downloads";
                // With every file processed no popup is shown. ChangeOption is set, but
                // SetNewFolderPath reads it only when IsPathChanged is true. While IsPathChanged
                // is still false from startup, the plain branch runs and both the current and
                // future paths take the new folder.
                SetNewFolderPath();
            }
        }

        #endregion

        /// <summary>
        /// Form Load
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LearningDownloadManager_Load(object sender, EventArgs e)
        {
            // Brings the window to the foreground once it has loaded.
            Activate();
        }

        #region Update Path

        /// <summary>
        /// To Update Path
        /// </summary>
        /// <param name="selectedOption">Selected Option</param>
        public void UpdatePath(string selectedOption, bool isPathChangedInPopup)
        {
            // Takes the popup's choice and asks for a folder. For a restart in the new location,
            // it hands the whole queue to the business layer.
            string methodName = "UpdatePath";
            try
            {
                ChangeOption = selectedOption;
                IsPathChanged = isPathChangedInPopup;
                // Kept so the label can be put back when the folder dialog is cancelled or the
                // same path is chosen.
                string pathBeforeSelection = lblCurrentPath.Text;
                // False when the dialog is cancelled or the chosen folder equals the path it is
                // compared with. On true, the settings already hold the new path.
                var isSetNewPathOk = SetNewFolderPath();

                if (isSetNewPathOk)
                {
                    //Handle Different Senario for Container too
                    if (IsPathChanged && ChangeOption == "Cancel and restart all downloads in new location")
                    {
                        // Paused containers get their Pause button shown again, because every
                        // download is being restarted. The option string must match the popup's
                        // text exactly.
                        var getContainerList = _downloadConcurrentQueue.Where(x => x.Type == "Container" && x.IsPause).ToList();
                        getContainerList.ForEach(y =>
                        {
                            this.Controls.Find(y.PauseId, true)[0].Visible = true;
                            this.Controls.Find(y.ResumeId, true)[0].Visible = false;
                        });

                        // Receives every record and the new DownloadFolderPath, which
                        // SetNewFolderPath has just saved. Pause All is then shown in place of
                        // Resume All.
                        businessLayer.StopAllDownLoad(_downloadConcurrentQueue, DownloadFolderPath);
                        btnPauseAll.Visible = true;
                        btnResumeAll.Visible = false;
                    }
                }
                else
                {
                    // Puts back the text read before the dialog and makes sure the label is
                    // visible.
                    lblCurrentPath.Text = pathBeforeSelection;
                    lblCurrentPath.Visible = true;
                }
            }
            catch (NullReferenceException nEx)
            {
                // Both handlers tag the exception with the method name in Data, report it through
                // the diagnostic service and rethrow it wrapped in DownLoadManagerException. The
                // NullReferenceException handler differs only in the type it catches.
                nEx.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(nEx, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured handling the button event", methodName), nEx);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured handling the button event", methodName), ex);
            }
        }

        #endregion

        #region Retry

        /// <summary>
        /// To Retry Download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnRetryDownload_Click(object sender, EventArgs e)
        {
            Button btn = (Button)sender;
            RetrySingleDownload(btn);
        }

        /// <summary>
        /// Retry failure download
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRestartFailureDownload_Click(object sender, EventArgs e)
        {
            RestartFailureDownloads();
        }

        /// <summary>
        /// To Clear DowndloadList From the List
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClearDownloadlistfromlist_Click(object sender, EventArgs e)
        {
            ClearDownloads();
        }

        #endregion

        #endregion Events

        #region LDM Method

        /// <summary>
        /// To Get LDM Settings
        /// </summary>
        /// <returns></returns>
        private List<DownloadSettings> GetLdmSettings()
        {
            string methodName = "GetLdmSettings";
            try
            {
                // A null result would fail on Count with NullReferenceException. That exception
                // passes through unwrapped, because this handler only catches
                // DownLoadManagerException.
                List<DownloadSettings> settingsList = businessLayer.GetLdmSettings();
                if (settingsList.Count > 0)
                {
                    return settingsList;
                }

                // An empty result yields a new empty list. Later, the First lookups in
                // StartBulkDownLoad and VisibleRetryDownloadFile throw InvalidOperationException,
                // and FirstOrDefault in DownloadFile returns null.
                return new List<DownloadSettings>();
            }
            catch (DownLoadManagerException dEx)
            {
                dEx.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(dEx, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured", methodName), dEx);
            }
        }

        /// <summary>
        /// To Update Status
        /// </summary>
        /// <param name="progressMsg"></param>
        /// <param name="statusMessage"></param>
        private void UpdateStatusMsg(string progressMsg, string statusMessage, Download download)
        {
            // Maps four statuses onto the record and the status label. The record written is the
            // one passed in. Pause, Resume, Stop and the bulk actions pass a fresh Download, so
            // their status write lands on that throwaway object. The real record's status is then
            // only what the caller wrote to it directly.
            string methodName = "UpdateStatusMsg";
            try
            {
                // Only "Complete" clears the comment label, found by the record's Index, so that
                // call needs the real record. DownloadComplete passes it.
                if (statusMessage == "Complete")
                {
                    // UpdateFileCounts, GetFileProcessedStatus and the bulk filters compare
                    // against this exact text.
                    download.DownloadFileStatus = "Download Complete Successfully";
                    // Dark green marks completion, failure is red, and every other state is black.
                    this.Controls.Find(progressMsg, true)[0].ForeColor = Color.FromArgb(11, 90, 11);
                    this.Controls.Find(progressMsg, true)[0].Text = statusMessage;
                    this.Controls.Find("lblComments" + download.Index, true)[0].Text = "";
                }
                else if (statusMessage == "Failed")
                {
                    download.DownloadFileStatus = "Failed";
                    this.Controls.Find(progressMsg, true)[0].ForeColor = Color.Red;
                    this.Controls.Find(progressMsg, true)[0].Text = statusMessage;
                }
                else if (statusMessage == "Cancelled")
                {
                    download.DownloadFileStatus = "Cancelled";
                    this.Controls.Find(progressMsg, true)[0].ForeColor = Color.Black;
                    this.Controls.Find(progressMsg, true)[0].Text = statusMessage;
                }
                else
                {
                    // Any other text, such as "Downloading", "Paused" or "Queued", records
                    // "Downloading" on the passed object while the label shows the given text.
                    download.DownloadFileStatus = "Downloading";
                    this.Controls.Find(progressMsg, true)[0].ForeColor = Color.Black;
                    this.Controls.Find(progressMsg, true)[0].Text = statusMessage;
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured", methodName), ex);
            }
        }

        /// <summary>
        /// To show Loader Message.
        /// </summary>
        /// <param name="loaderMessage"></param>
        private void ShowLoaderMessage(string loaderMessage)
        {
            // Finds controls by name although fields exist for them, and both give the same
            // controls. Runs on the UI thread, invoked from SetNewFolderPath when a restart in a
            // new location leaves entries in the queue.
            this.Controls.Find("lblLoaderMessage", true)[0].Text = loaderMessage;
            this.Controls.Find("pnlCopy", true)[0].Visible = true;
            this.Controls.Find("btnPauseAll", true)[0].Enabled = false;
            // Enabled was just set to false, so this check always passes and the button turns
            // grey.
            if (!this.Controls.Find("btnPauseAll", true)[0].Enabled)
            {
                btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
            }
            this.Controls.Find("btnCancelAll", true)[0].Enabled = false;
            if (!this.Controls.Find("btnCancelAll", true)[0].Enabled)
            {
                btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
            }
            // The Change link is disabled, so no second path change can start while the loader
            // shows.
            this.Controls.Find("lnkChange", true)[0].Enabled = false;
            
        }

        /// <summary>
        /// To hide Loader Message.
        /// </summary>
        private void HideLoaderMessage()
        {
            // Called through Invoke at the start of every DownloadFile. The loader and the greyed
            // bulk buttons are therefore reset as soon as any file starts or restarts, including
            // after a retry.
            this.Controls.Find("lblLoaderMessage", true)[0].Text = string.Empty;
            this.Controls.Find("pnlCopy", true)[0].Visible = false;

            this.Controls.Find("btnPauseAll", true)[0].Enabled = true;
            if (this.Controls.Find("btnPauseAll", true)[0].Enabled)
            {
                // Restores the active dark colour for each re-enabled button.
                btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
            }
            // Resume All shares Pause All's spot, and a retry greys both.
            this.Controls.Find("btnResumeAll", true)[0].Enabled = true;
            if (this.Controls.Find("btnResumeAll", true)[0].Enabled)
            {
                btnResumeAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
            }
            this.Controls.Find("btnCancelAll", true)[0].Enabled = true;
            if (this.Controls.Find("btnCancelAll", true)[0].Enabled)
            {
                btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
            }
            // Re-enables the Change link that ShowLoaderMessage disabled.
            this.Controls.Find("lnkChange", true)[0].Enabled = true;
        }

        /// <summary>
        /// To Update Error Msg
        /// </summary>
        /// <param name="comment"></param>
        /// <param name="exceptionMsg"></param>
        private void UpdateErrorMsg(string comment, string exceptionMsg, Download download)
        {
            string methodName = "UpdateErrorMsg";
            try
            {
                // Messages longer than 40 characters show their first 40 plus "...". For example,
                // the 55-character disk space message shows 40 characters and the dots, and the
                // full text goes into the tooltip.
                this.Controls.Find(comment, true)[0].Text = exceptionMsg.Length > 40 ? exceptionMsg.Substring(0, 40) + "..." : exceptionMsg;
                // The tooltip holds the untruncated message on the comment label.
                toolTipDownloadItem.SetToolTip(this.Controls.Find(comment, true)[0], exceptionMsg);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while updating error message.", methodName), ex);
            }
        }

        /// <summary>
        /// To Download Complete
        /// </summary>
        /// <param name="download"></param>
        private void DownloadComplete(Download download)
        {
            string methodName = "DownloadComplete";
            try
            {
                // Runs on the UI thread through Invoke from DownloadFile, so these nested Invoke
                // calls execute at once. The row's buttons are swapped for their disabled images
                // first, then the status shows Complete.
                this.Invoke(new EnablePauseButton(DisableControlsOnCompleteDownload), download);
                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Complete", download);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while updating status for successful download.", methodName), ex);
            }
        }

        /// <summary>
        /// To Update Progress
        /// </summary>
        /// <param name="bytesRead"></param>
        /// <param name="totalBytes"></param>
        /// <param name="download"></param>
        private void UpdateProgress(long bytesRead, long totalBytes, Download download)
        {
            string methodName = "UpdateProgress";
            try
            {
                // Integer percent of the full size: for 3,500,000 of 10,000,000 bytes, 350,000,000
                // / 10,000,000 = 35. A total of 0 throws DivideByZeroException, which is wrapped
                // and rethrown. After a resume, bytesRead is the cumulative BytesSize and
                // totalBytes is the size stored from the first response, so the percent continues
                // where it paused.
                download.PercentProgress = Convert.ToInt32((bytesRead * 100) / totalBytes);
                // A record already marked complete always shows 100.
                if (download.DownloadComplete)
                {
                    download.PercentProgress = 100;
                }

                this.Controls.Find(download.ProgressId, true)[0].Text = download.PercentProgress.ToString() + "%";

                // Mirrors the percent into a second field that the button check below reads.
                download.InProgressDownloadValue = download.PercentProgress;

                // At 100 the row's pause, resume and stop buttons are disabled, so nothing can act
                // on a finished file.
                if (download.InProgressDownloadValue >= 100)
                {
                    // File rows name all their buttons by row index. Container rows name pause and
                    // resume by ParentId, but stop by Index here.
                    if (download.Type != "Container")
                    {
                        this.Controls.Find("btnPause" + download.Index, true)[0].Enabled = false;
                        this.Controls.Find("btnResume" + download.Index, true)[0].Enabled = false;
                        this.Controls.Find("btnStop" + download.Index, true)[0].Enabled = false;
                        this.Controls.Find("btnRetryDownload" + download.Index, true)[0].Visible = false;
                    }
                    else
                    {
                        this.Controls.Find("btnPause" + download.ParentId, true)[0].Enabled = false;
                        this.Controls.Find("btnResume" + download.ParentId, true)[0].Enabled = false;
                        this.Controls.Find("btnStop" + download.Index, true)[0].Enabled = false;
                        this.Controls.Find("btnResume" + download.ParentId, true)[0].Enabled = false;
                    }
                }
                // Recomputes the overall bar on the UI thread after every chunk of every file.
                UpdateProgressBar(_downloadConcurrentQueue);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while updating progress", methodName), ex);
            }
        }

        /// <summary>
        /// To Download File
        /// </summary>
        /// <param name="download"></param>
        /// <param name="ts"></param>
        public void DownloadFile(Download download, CancellationTokenSource ts)
        {
            // DownloadFile runs on a worker task, so every control change goes through Invoke or
            // BeginInvoke. BeginInvoke here does not wait for the Clear button to hide.
            this.BeginInvoke(new EnableControlsCallBack(() => btnClearDownloadlistfromlist.Visible = false));
            // Cleared so the monitor may call ShowClearDownload again once no file is left to
            // start.
            IsCountSame = false;
            // Setting IsInitiated first removes the file from the monitor's eligible set, which
            // needs IsInitiated false or RestartFlag true.
            download.IsInitiated = true;
            download.DownloadFileStatus = "Download Initiated";
            string methodName = "DownloadFile";
            HttpWebResponse response = null;
            Stream responseStream = null;
            Stream fileStream = null;
            GenericConstants.BusinessProcessName = methodName;
            try
            {
                // A restart of a file that already finished only asks the business layer to remove
                // the old files. The record stays complete, and the method returns without sending
                // any request.
                if (download.RestartFlag && download.DownloadComplete)
                {
                    download.RestartFlag = false;
                    businessLayer.DeleteOldFilesWhenDownloadRestarted(download);
                    download.DownloadComplete = true;
                    download.DownloadFileStatus = "Download Complete Successfully";
                    download.OldDownloadPath = download.DownloadPath;
                    return;
                }
                // A fresh start resets size, byte count and percent. A resume keeps BytesSize,
                // because it becomes the Range offset below.
                if (!download.IsResume)
                {
                    download.DownloadFileSize = 0;
                    download.BytesSize = 0;
                    download.PercentProgress = 0;
                }
                //Hide download in progress message in copy Panel in downloadFile also for container.
                this.Invoke(new HideLoaderDelegate(HideLoaderMessage));

                // Multiplier for the limit passed to SetDownloadLimit, 10 by default. The value is
                // multiplied by 1,048,576 below.
                int numberOfBytesToDownload = 10;
                // FirstOrDefault gives null when no DownloadLimit entry exists. Reading
                // SettingsValue then throws NullReferenceException, which ends in
                // HandleDownloadFileException like any other failure.
                var fromSetting = ldmSettingsList.Where(x => x.Settingskey == "DownloadLimit").FirstOrDefault();
                if (fromSetting.SettingsValue != null)
                {
                    string numberOfBytesToDownloadFromSetting = fromSetting.SettingsValue;
                    if (!String.IsNullOrEmpty(numberOfBytesToDownloadFromSetting))
                    {
                        // A value that does not parse makes TryParse set the variable to 0, which
                        // turns off the SetSpeedLimit calls in the loop. A value of "5" gives a
                        // limit object built with 5,242,880.
                        int.TryParse(numberOfBytesToDownloadFromSetting, out numberOfBytesToDownload);
                    }
                }

                // Process-wide setting that allows TLS 1.0, 1.1 and 1.2 for this and every later
                // request. Each worker sets it again before its own request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

                // Counts toward the monitor's running total from here until pause, stop, failure
                // or completion clears it.
                download.IsThreadRunning = true;
                // The business layer is told about the start here, and about the end after
                // completion or final failure.
                businessLayer.UpdateDownloadStatus(download, PartnerId);

                // Free space on the drive root of the target path. It is compared with the file
                // size once the response arrives.
                var root = Path.GetPathRoot(download.DownloadPath);
                var diskSpace = businessLayer.AvailableDiskSpace(root);

                LoggerInstance.TraceInTelemetry(string.Format("Download Start for the file : {0} ", download.Data), methodName);
                // Three synchronous UI updates before the request. They set the status text,
                // enable Pause, and reset pause, resume and stop while clearing the old comment.
                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Downloading", download);
                this.Invoke(new EnablePauseButton(EnablePauseButtonOnResume), download);
                this.Invoke(new EnablePauseButton(ChangeControlsOnRestartDownload), download);

                // The cast to HttpWebRequest needs an http or https URL. Other supported schemes
                // give a different request type, and the cast throws InvalidCastException.
                var request = (HttpWebRequest)WebRequest.Create(download.UrlFile);
                // GetResponse waits without a time limit.
                request.Timeout = Timeout.Infinite;
                // Sends the current Windows user's credentials when the server asks for them.
                request.Credentials = CredentialCache.DefaultNetworkCredentials;
                // A resume asks only for the missing bytes while the partial file still exists.
                // With BytesSize 4,194,304 the request carries Range: bytes=4194304-. Without the
                // file, the request asks for the whole content.
                if (download.IsResume)
                {
                    if (File.Exists(download.DownloadPath))
                    {
                        request.AddRange(download.BytesSize);
                    }
                    else
                    {
                        download.PercentProgress = 0;
                        download.IsResume = false;
                    }
                }
                // Blocks until the headers arrive. An error status such as 404 or 503 throws
                // WebException, which lands in the catch below.
                response = (HttpWebResponse)request.GetResponse();
                request.KeepAlive = false;

                long downloadFileSize = 0;
                // The size is taken from the first full response only. On a resumed 206 response,
                // ContentLength is just the remaining part, so the stored full size is kept for
                // the percent.
                if (download.DownloadFileSize == 0)
                {
                    downloadFileSize = download.DownloadFileSize = response.ContentLength;
                }
                else
                {
                    downloadFileSize = download.DownloadFileSize;
                }
                // A file larger than the free space is marked failed with an explanation, and
                // IsThreadRunning is cleared. IsInitiated stays true, so the monitor does not pick
                // the file again. Cancelling the token does not stop this running method, because
                // the token was only handed to StartNew.
                if (downloadFileSize > diskSpace)
                {
                    this.Invoke(new StatusMsg(UpdateErrorMsg), download.Comment, "You don't have enough disk space to download this file.", download);
                    this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Failed", download);
                    download.IsThreadRunning = false;
                    ts.Cancel();
                }
                else if (downloadFileSize == -1)
                {
                    this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Failed", download);
                    download.IsThreadRunning = false;
                }
                else
                {
                    // A resume appends to the existing partial file, so the Range bytes follow the
                    // ones already written.
                    if (download.IsResume)
                    {
                        fileStream = new FileStream(download.DownloadPath, FileMode.Append, FileAccess.Write, FileShare.None);
                    }
                    else if (File.Exists(download.DownloadPath))
                    {
                        if (chkOverrideAllDownloads.Checked)
                        {
                            // FileMode.Truncate needs the file to exist, which the check above
                            // ensured.
                            businessLayer.CreateDirectory(download.ContainerPath);
                            fileStream = new FileStream(download.DownloadPath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                        }
                        else
                        {
                            // The configured message has "$" replaced by the file name. The
                            // question is shown from this worker task, which waits for the answer
                            // while other workers keep running.
                            string message = ConfigurationManager.AppSettings["FileExistsMessage"];
                            string caption = "Confirm";
                            var buttons = MessageBoxButtons.YesNo;
                            var result = MessageBox.Show(message.Replace("$", Path.GetFileName(download.DownloadPath)), caption, buttons);
                            if (result == System.Windows.Forms.DialogResult.Yes)
                            {
                                businessLayer.CreateDirectory(download.ContainerPath);
                                fileStream = new FileStream(download.DownloadPath, FileMode.Truncate, FileAccess.Write, FileShare.None);
                            }
                            else
                            {
                                // The numbered name comes from the response URI path, which
                                // follows redirects, not from the row's target path. For
                                // "/files/report.pdf" the loop tries report(1).pdf, then
                                // report(2).pdf and so on in ContainerPath until it finds a name
                                // not yet taken.
                                string fileName = response.ResponseUri.AbsolutePath;
                                string renamedFilePath;
                                int num = 1;
                                do
                                {
                                    renamedFilePath = Path.Combine(download.ContainerPath, Path.GetFileNameWithoutExtension(fileName) + "(" + num.ToString() + ")" + Path.GetExtension(fileName));
                                    num++;
                                }
                                while (File.Exists(renamedFilePath));

                                fileStream = new FileStream(renamedFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
                                // A later resume, stop or move works on the numbered copy.
                                download.DownloadPath = download.OldDownloadPath = renamedFilePath;
                            }
                        }
                    }
                    else
                    {
                        // A new file: the sanitized content folder is created first, then the
                        // file.
                        businessLayer.CreateDirectory(download.ContainerPath);
                        fileStream = new FileStream(download.DownloadPath, FileMode.Create, FileAccess.Write, FileShare.None);
                    }

                    // The null check below guards the read loop against a missing body stream.
                    responseStream = response.GetResponseStream();

                    if (responseStream != null)
                    {
                        int bytesRead;
                        // 1 MiB buffer. Read may return fewer bytes, and only bytesRead bytes are
                        // written.
                        int bufferSize = 1048576;
                        // One limit object per file, built from the configured multiplier times
                        // 1,048,576.
                        SetDownloadLimit downloadLimit = new SetDownloadLimit(1048576 * numberOfBytesToDownload);
                        byte[] buffer = new byte[bufferSize];
                        while ((bytesRead = responseStream.Read(buffer, 0, bufferSize)) > 0)
                        {
                            fileStream.Write(buffer, 0, bytesRead);

                            // BytesSize is cumulative across pauses, because a resume keeps it. It
                            // serves both as the progress numerator and as the next Range offset.
                            download.BytesSize += bytesRead;

                            // Invoke blocks this worker on every chunk until the UI thread has
                            // updated the row and the overall bar.
                            this.Invoke(new UpdateProgressCallback(UpdateProgress), download.BytesSize, downloadFileSize, download);

                            // Stop is checked after each written chunk, so at most one more buffer
                            // is written after the click.
                            if (download.StopFlag)
                            {
                                // The Close calls below end the transfer. The finally block closes
                                // the same objects again without further effect.
                                ts.Cancel();
                                responseStream.Flush();
                                fileStream.Flush();

                                response.Close();
                                responseStream.Close();
                                fileStream.Close();

                                // Passes the real record, so "Cancelled" is recorded on it as well
                                // as shown.
                                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Cancelled", download);
                                download.IsThreadRunning = false;
                                // StopFlag is cleared, but the IsForcefulStop set by the stop
                                // handlers remains, which keeps the monitor from starting this
                                // file again.
                                download.StopFlag = false;
                                // The partial file at OldDownloadPath is deleted only for a File
                                // that is not being restarted. For a numbered copy, both paths
                                // were set to that copy.
                                if (download.Type == "File" && !download.RestartFlag)
                                {
                                    businessLayer.DeleteFile(download.OldDownloadPath);
                                }
                                // The business layer is then asked to delete the file's folder.
                                var directoryPath = Path.GetDirectoryName(download.OldDownloadPath);
                                businessLayer.DeleteDirectory(directoryPath);
                                download.OldDownloadPath = download.DownloadPath;

                                // Clears initiation, completion and percent so the record reads as
                                // not started.
                                download.IsInitiated = false;
                                download.DownloadComplete = false;
                                download.PercentProgress = 0;
                                return;
                            }
                            // A zero multiplier skips the throttle call.
                            if (numberOfBytesToDownload > 0)
                            {
                                downloadLimit.SetSpeedLimit(bytesRead);
                            }
                            // Pause is seen after the current chunk: everything is closed and the
                            // row shows Paused. IsInitiated stays true, so the monitor leaves the
                            // file alone until ResumeDownLoad or ResumeAll clears it and sets
                            // IsResume. The next run then appends from BytesSize.
                            if (download.IsPause)
                            {
                                responseStream.Flush();
                                fileStream.Flush();

                                response.Close();
                                responseStream.Close();
                                fileStream.Close();

                                // Passes the real record, so UpdateStatusMsg's fallback records
                                // "Downloading" on it while the label reads Paused.
                                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Paused", download);

                                download.IsInitiated = true;
                                ts.Cancel();
                                return;
                            }
                        }

                        // Read returned 0, so the file is treated as complete. BytesSize is not
                        // compared with downloadFileSize.
                        ts.Cancel();
                        // Flags are reset before the counts are refreshed, so UpdateFileCounts
                        // already sees "Download Complete Successfully".
                        ResetFlagOnDownloadComplete(download);
                        this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
                        LoggerInstance.TraceInTelemetry(string.Format("Download Completed for the file : {0} ", download.Data), methodName);
                        // Swaps the row buttons for their disabled images and shows Complete. The
                        // business layer is updated after that.
                        this.Invoke(new DownloadCompleteDel(DownloadComplete), download);
                        businessLayer.UpdateDownloadStatus(download, PartnerId);
                    }
                }
            }
            catch (Exception ex)
            {
                // Network, file and UI errors all end here, and HandleDownloadFileException
                // chooses between a silent retry and a visible failure. An error response is
                // closed first so that its connection is free for the retry.
                (ex as WebException)?.Response?.Close();
                // Chooses between a silent retry and a visible failure. Nothing is rethrown, so
                // the task ends normally.
                HandleDownloadFileException(ex, download, methodName);
            }
            finally
            {
                // Also runs after the pause, stop, failure and early-return paths. Calling Close
                // on a stream or response already closed there has no further effect.
                if (responseStream != null)
                    responseStream.Close();

                if (response != null)
                    response.Close();

                if (fileStream != null)
                    fileStream.Close();
            }
        }

        /// <summary>
        /// To Start Download
        /// </summary>
        /// <param name="partnerId"></param>
        public void StartDownLoad(string partnerId)
        {
            // Builds the header, then one row of controls and one Download record per entry in
            // list order, and finally starts the downloads.
            string methodName = "StartDownLoad";
            GenericConstants.BusinessProcessName = methodName;
            try
            {
                // Cleared so the monitor's ShowClearDownload check can run for the new rows.
                IsCountSame = false;
                string comment = "Comments";
                string percentLabel = "%";
                string itemLabel = "Item";
                string actionLabel = "Actions";
                string statusLabel = "Status";

                // The list order becomes both the row order and the queue order, and the monitor
                // follows that order when it picks the next file.
                List<Download> containerResultList = businessLayer.GetContainerNameByCustomerId(partnerId, true);

                // Header x positions match the row columns. Status starts near 10, the divider
                // lines sit at 150, 240, 600 and 690, and every row draws the same dividers.
                Label lblHeaderStatus = new Label() { Location = new System.Drawing.Point(10, 5), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = statusLabel, Name = "lblHeaderStatus", Width = 130, Font = new Font(font, LabelSize) };
                Label lblHeaderStatusLine = new Label() { Name = "lblHeaderSecondLineLine", Location = new System.Drawing.Point(150, 0), Width = 1, Height = 75, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                Label lblHeaderActions = new Label() { Location = new System.Drawing.Point(170, 5), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = actionLabel, Name = "lblHeaderCheckbox", Width = 55, Font = new Font(font, LabelSize) };
                Label lblHeaderActionsLine = new Label() { Name = "lblHeaderThirdLineLine", Location = new System.Drawing.Point(240, 0), Width = 1, Height = 75, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                Label lblHeaderItem = new Label() { Location = new System.Drawing.Point(260, 5), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = itemLabel, Width = 320, Font = new Font(font, LabelSize) };
                Label lblHeaderItemLine = new Label() { Name = "lblHeaderFourthLineLine", Location = new System.Drawing.Point(600, 0), Width = 1, Height = 75, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                Label lblHeaderPercent = new Label() { Location = new System.Drawing.Point(620, 5), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = percentLabel, Width = 60, Name = "lblHeaderPercent", Font = new Font(font, LabelSize) };
                Label lblHeaderPercentLine = new Label() { Name = "lblHeaderFifthLine", Location = new System.Drawing.Point(690, 0), Width = 1, Height = 75, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                Label lblHeaderComments = new Label() { Location = new System.Drawing.Point(800, 5), TextAlign = System.Drawing.ContentAlignment.MiddleCenter, Text = comment, Name = "lblHeaderComments", Width = 100, Font = new Font(font, LabelSize) };
                // Added last, so it has the lowest z-order in HeaderPanel and sits behind the
                // other header labels. WinForms draws controls added earlier on top.
                Label lblHeaderBackground = new Label() { Location = new System.Drawing.Point(0, -4), Width = 1000, Height = 40, UseWaitCursor = true };

                HeaderPanel.Controls.Add(lblHeaderStatus);
                HeaderPanel.Controls.Add(lblHeaderStatusLine);
                HeaderPanel.Controls.Add(lblHeaderActions);
                HeaderPanel.Controls.Add(lblHeaderActionsLine);
                HeaderPanel.Controls.Add(lblHeaderItem);
                HeaderPanel.Controls.Add(lblHeaderItemLine);
                HeaderPanel.Controls.Add(lblHeaderPercent);
                HeaderPanel.Controls.Add(lblHeaderPercentLine);
                HeaderPanel.Controls.Add(lblHeaderComments);
                HeaderPanel.Controls.Add(lblHeaderBackground);

                // rowIndex is the suffix of every control name in the row.
                // fileLengthCounter counts rows for the separator rule below.
                int rowIndex = 0;
                int fileLengthCounter = 0;
                // A null or empty list builds no rows. StartBulkDownLoad then finds the queue
                // empty and starts no monitor, which StartDownLoadSecondInstance detects through
                // IsMonitorStarted.
                if (containerResultList != null && containerResultList.Count > 0)
                {
                    foreach (var item in containerResultList.ToList())
                    {
                        // Even rows are white and odd rows light grey, and the button images
                        // follow the same parity.
                        Color rowcolor = rowIndex % 2 == 0 ? Color.FromArgb(255, 255, 255) : Color.FromArgb(228, 228, 228);

                        // Rows are 40 pixels apart. Row 2 has yPos 120, so its background starts
                        // at 120 - 9 - 40 = 71. Adding AutoScrollPosition.Y, which is zero or
                        // negative, places the row correctly when the panel is scrolled: 200
                        // pixels down, it is -200.
                        int yPos = 40 * (rowIndex + 1);
                        // Container rows get pause, resume and stop buttons named by ParentId, so
                        // one set of buttons stands for every record with that ParentId. Their
                        // other controls use rowIndex.
                        if (item.Type == "Container")
                        {
                            Label lblSPC = new Label() { Name = "lblStatus" + rowIndex, Location = new Point(20, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Width = 100, TextAlign = ContentAlignment.MiddleCenter, BackColor = rowcolor, Font = new Font(font, LabelSize, FontStyle.Bold) };
                            downloadPanel.Controls.Add(lblSPC);
                            Label lblSecondlinelinecrl = new Label() { Name = "lblContainerSecondLineLine" + rowIndex, Location = new Point(150, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblSecondlinelinecrl);
                            // Pause, Resume and both of their disabled images sit at x 160. Pause
                            // is added first and so lies on top, and later code toggles Visible to
                            // decide which one shows.
                            Button btnPCPause = new Button { Name = "btnPause" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCPause.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey : Resources.pause_white;
                            btnPCPause.Click += new System.EventHandler(this.BtnPauseContainer_Click);

                            downloadPanel.Controls.Add(btnPCPause);
                            btnPCPause.FlatStyle = FlatStyle.Flat;
                            btnPCPause.FlatAppearance.BorderSize = 0;

                            Button btnPCPlay = new Button { Name = "btnResume" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCPlay.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey : Resources.resume_white;
                            btnPCPlay.Click += new System.EventHandler(this.BtnResumeContainer_Click);

                            downloadPanel.Controls.Add(btnPCPlay);
                            btnPCPlay.FlatStyle = FlatStyle.Flat;
                            btnPCPlay.FlatAppearance.BorderSize = 0;

                            Button btnPCClose = new Button { Name = "btnStop" + item.ParentId, Location = new Point(200, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCClose.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey : Resources.cancel_white;
                            btnPCClose.Click += new System.EventHandler(this.BtnStopContainer_Click);

                            downloadPanel.Controls.Add(btnPCClose);
                            btnPCClose.FlatStyle = FlatStyle.Flat;
                            btnPCClose.FlatAppearance.BorderSize = 0;
                            // Parent is only set by the Add above, so the colour copy must come
                            // after it.
                            btnPCClose.BackColor = btnPCClose.Parent.BackColor;

                            // Disabled images are added after the active buttons, so they stay
                            // hidden behind them until DisableControlsOnCompleteDownload or
                            // ChangeControlsOnSingleCancelClick hides the active ones.
                            Button btnPauseContainerDisabled = new Button { Name = "btnPauseDisabled" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPauseContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey_disabled : Resources.pause_white_disabled;
                            downloadPanel.Controls.Add(btnPauseContainerDisabled);
                            btnPauseContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnPauseContainerDisabled.FlatAppearance.BorderSize = 0;

                            Button btnResumeContainerDisabled = new Button { Name = "btnResumeDisabled" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnResumeContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey_disabled : Resources.resume_white_disabled;
                            downloadPanel.Controls.Add(btnResumeContainerDisabled);
                            btnResumeContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnResumeContainerDisabled.FlatAppearance.BorderSize = 0;

                            Button btnStopContainerDisabled = new Button { Name = "btnStopDisabled" + item.ParentId, Location = new Point(200, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnStopContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey_disabled : Resources.cancel_white_disabled;
                            downloadPanel.Controls.Add(btnStopContainerDisabled);
                            btnStopContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnStopContainerDisabled.FlatAppearance.BorderSize = 0;
                            btnStopContainerDisabled.BackColor = btnStopContainerDisabled.Parent.BackColor;

                            Label lblthirdlinelinecrl = new Label() { Name = "lblContainerThirdLineLine" + rowIndex, Location = new Point(240, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblthirdlinelinecrl);
                            // Long names show 40 characters plus "..." and keep the full text as a
                            // tooltip.
                            Label lblItemcrl = new Label() { Name = "lblItem" + rowIndex, Location = new Point(280, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Data.Length > 40 ? item.Data.Substring(0, 40) + "..." : item.Data, Width = 300, BackColor = rowcolor, Font = new Font(font, 12F) };
                            downloadPanel.Controls.Add(lblItemcrl);
                            toolTipDownloadItem.SetToolTip(lblItemcrl, item.Data);

                            Label lblFourthlinelinecrl = new Label() { Name = "lblContainerFourthLineLine" + rowIndex, Location = new Point(600, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font("Bold", 10F) };
                            downloadPanel.Controls.Add(lblFourthlinelinecrl);
                            Label lblPercentcrl = new Label() { Name = "lblPercent" + rowIndex, Location = new Point(620, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Percent, Width = 60, TextAlign = ContentAlignment.MiddleCenter, BackColor = rowcolor, Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblPercentcrl);
                            Label lblFifthPline = new Label() { Name = "lblContainerFifthLine" + rowIndex, Location = new Point(690, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblFifthPline);
                            // The container's retry button gets no Click handler, unlike the file
                            // row's.
                            Button btnRetrycrl = new Button { Name = "btnRetryDownload" + rowIndex, Location = new Point(720, yPos + 10 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImage = Resources.retry_download, BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow, Visible = false };
                            downloadPanel.Controls.Add(btnRetrycrl);
                            btnRetrycrl.FlatStyle = FlatStyle.Flat;
                            btnRetrycrl.FlatAppearance.BorderSize = 0;
                            btnRetrycrl.BackColor = btnRetrycrl.Parent.BackColor;

                            Label lblComment = new Label() { Name = "lblComments" + rowIndex, Location = new Point(750, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Comment, Width = 100, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblComment);
                            // Added after the row's other controls, so it lies behind them.
                            Label lblRowBackground = new Label() { Location = new Point(0, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 40, BackColor = rowcolor, UseWaitCursor = true };
                            downloadPanel.Controls.Add(lblRowBackground);
                            // Every container row gets a separator, while file rows follow the
                            // rule below.
                            Label lblRowSeparator = new Label() { Location = new Point(0, yPos + 31 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 1, UseWaitCursor = true, BorderStyle = BorderStyle.FixedSingle, ForeColor = Color.Red };
                            downloadPanel.Controls.Add(lblRowSeparator);

                            // Counts every row, so in this method it stays equal to rowIndex.
                            fileLengthCounter++;
                        }
                        else
                        {
                            // File status labels start at x 40, indented from the container's 20.
                            Label lblSPF = new Label() { Name = "lblStatus" + rowIndex, Location = new Point(40, yPos + downloadPanel.AutoScrollPosition.Y - 40), Width = 100, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblSPF);
                            Label lblsl = new Label() { Name = "lblSecondLineLine" + rowIndex, Location = new Point(150, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblsl);
                            // File buttons are named by rowIndex, so each file row has its own
                            // pause, resume and stop.
                            Button btnPFPause = new Button { Name = "btnPause" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFPause.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey : Resources.pause_white;
                            btnPFPause.Click += new System.EventHandler(this.BtnPause_Click);

                            downloadPanel.Controls.Add(btnPFPause);
                            btnPFPause.FlatStyle = FlatStyle.Flat;
                            btnPFPause.FlatAppearance.BorderSize = 0;
                            Button btnPFPlay = new Button { Name = "btnResume" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFPlay.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey : Resources.resume_white;
                            btnPFPlay.Click += new System.EventHandler(this.BtnResume_Click);

                            downloadPanel.Controls.Add(btnPFPlay);
                            btnPFPlay.FlatStyle = FlatStyle.Flat;
                            btnPFPlay.FlatAppearance.BorderSize = 0;

                            Button btnPFClose = new Button { Name = "btnStop" + rowIndex, Location = new Point(200, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFClose.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey : Resources.cancel_white;
                            btnPFClose.Click += new System.EventHandler(this.BtnStop_Click);

                            downloadPanel.Controls.Add(btnPFClose);
                            btnPFClose.FlatStyle = FlatStyle.Flat;
                            btnPFClose.FlatAppearance.BorderSize = 0;
                            btnPFClose.BackColor = btnPFClose.Parent.BackColor;

                            Button btnPauseDisabled = new Button { Name = "btnPauseDisabled" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPauseDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey_disabled : Resources.pause_white_disabled;
                            downloadPanel.Controls.Add(btnPauseDisabled);
                            btnPauseDisabled.FlatStyle = FlatStyle.Flat;
                            btnPauseDisabled.FlatAppearance.BorderSize = 0;

                            Button resumeDisabled = new Button { Name = "btnResumeDisabled" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            resumeDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey_disabled : Resources.resume_white_disabled;
                            downloadPanel.Controls.Add(resumeDisabled);
                            resumeDisabled.FlatStyle = FlatStyle.Flat;
                            resumeDisabled.FlatAppearance.BorderSize = 0;

                            Button stopDisabled = new Button { Name = "btnStopDisabled" + rowIndex, Location = new Point(200, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            stopDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey_disabled : Resources.cancel_white_disabled;
                            downloadPanel.Controls.Add(stopDisabled);
                            stopDisabled.FlatStyle = FlatStyle.Flat;
                            stopDisabled.FlatAppearance.BorderSize = 0;
                            stopDisabled.BackColor = stopDisabled.Parent.BackColor;

                            var lblthirdline = new Label() { Name = "lblThirdLineLine" + rowIndex, Location = new Point(240, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblthirdline);
                            var lblItem = new Label() { Name = "lblItem" + rowIndex, Location = new Point(280, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Data.Length > 40 ? item.Data.Substring(0, 40) + "..." : item.Data, Width = 300, BackColor = rowcolor, Font = new Font(font, 10F) };
                            downloadPanel.Controls.Add(lblItem);

                            toolTipDownloadItem.SetToolTip(lblItem, item.Data);
                            Label lblfourthline = new Label() { Name = "lblFourthLineLine" + rowIndex, Location = new Point(600, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]) };
                            downloadPanel.Controls.Add(lblfourthline);
                            Label lblPercent = new Label() { Name = "lblPercent" + rowIndex, Location = new Point(620, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Percent, Width = 60, Height = 30, BackColor = rowcolor, Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblPercent);
                            Label lblfifthline = new Label() { Name = "lblFifthLine" + rowIndex, Location = new Point(690, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblfifthline);
                            Button btnRetry = new Button { Name = "btnRetryDownload" + rowIndex, Location = new Point(710, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImage = Resources.retry_download, BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow, Visible = false };
                            // Clicking retry finds the record through RetryDownloadFileName, which
                            // carries this same name.
                            btnRetry.Click += new System.EventHandler(this.BtnRetryDownload_Click);

                            downloadPanel.Controls.Add(btnRetry);
                            btnRetry.FlatStyle = FlatStyle.Flat;
                            btnRetry.FlatAppearance.BorderSize = 0;
                            btnRetry.BackColor = btnRetry.Parent.BackColor;
                            Label lblComment = new Label() { Name = "lblComments" + rowIndex, Location = new Point(770, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Comment, Width = 280, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblComment);
                            Label lblRowBackground = new Label() { Location = new Point(0, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 40, BackColor = rowcolor, UseWaitCursor = true };
                            downloadPanel.Controls.Add(lblRowBackground);
                            // From the eleventh row on, a row skips the separator only when it is
                            // the last entry. With 15 entries, the last row has counter 14, which
                            // is at least 10 and equals 15 - 1, so it gets none. With 8 entries
                            // every row gets one.
                            if (fileLengthCounter < 10 || (fileLengthCounter >= 10 && fileLengthCounter != containerResultList.Count() - 1))
                            {
                                Label lblRowSeparator = new Label() { Location = new Point(0, yPos + 31 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 1, UseWaitCursor = true, BorderStyle = BorderStyle.FixedSingle, ForeColor = Color.Red };
                                downloadPanel.Controls.Add(lblRowSeparator);
                            }

                            fileLengthCounter++;
                        }

                        // Each run of characters other than letters and digits in the content
                        // folder name becomes one "-", so "Module 1: Intro" gives
                        // "Module-1-Intro". The file name is the last segment of the item's Data.
                        string newFilePath = Path.Combine(Path.Combine(DownloadFolderPath, Regex.Replace(item.ContentFolderName, "[^0-9a-zA-Z]+", "-")), Path.GetFileName(item.Data));

                        // The record stores control names, not controls, and every later update
                        // finds them with Controls.Find. Status, percent, comment and retry names
                        // use rowIndex, while a container's button names use ParentId.
                        Download newDownload = new Download
                        {
                            Index = rowIndex,
                            ProgressMsg = "lblStatus" + rowIndex,
                            CheckId = "ChkFileName" + rowIndex,
                            ProgressId = "lblPercent" + rowIndex,
                            PauseId = item.Type == "Container" ? "btnPause" + item.ParentId : "btnPause" + rowIndex,
                            IsPause = false,
                            IsResume = false,
                            StopFlag = false,
                            ResumeId = item.Type == "Container" ? "btnResume" + item.ParentId : "btnResume" + rowIndex,
                            StopId = item.Type == "Container" ? "btnStop" + item.ParentId : "btnStop" + rowIndex,
                            StartId = "btnStartFile" + rowIndex,
                            IsChecked = false,
                            TimeRemaining = "lblTimeRemaining" + rowIndex,
                            UrlFile = item.DownLoadUrl,
                            Type = item.Type,
                            Data = item.Data,
                            YPosition = yPos,
                            Comment = "lblComments" + rowIndex,
                            OldDownloadPath = newFilePath,
                            DownloadPath = newFilePath,
                            ParentId = item.ParentId,
                            ContainerPath = Path.Combine(DownloadFolderPath, Regex.Replace(item.ContentFolderName, "[^0-9a-zA-Z]+", "-")),
                            RetryDownloadFileName = "btnRetryDownload" + rowIndex,
                            PauseIdDisabled = item.Type == "Container" ? "btnPauseDisabled" + item.ParentId : "btnPauseDisabled" + rowIndex,
                            ResumeDisabled = item.Type == "Container" ? "btnResumeDisabled" + item.ParentId : "btnResumeDisabled" + rowIndex,
                            StopDisabled = item.Type == "Container" ? "btnStopDisabled" + item.ParentId : "btnStopDisabled" + rowIndex,
                        };
                        newDownload.ContentFolderName = item.ContentFolderName;
                        newDownload.DownloadFileId = item.DownloadFileId;
                        newDownload.BaseFileName = item.BaseFileName;
                        // ConcurrentQueue keeps insertion order, which both the first batch and
                        // the monitor follow.
                        _downloadConcurrentQueue.Enqueue(newDownload);

                        rowIndex++;
                    }
                }
                // Sets every file row's status label to "Queued". Container rows keep an empty
                // status.
                UpdateQueuedStatus();

                downloadPanel.AutoScroll = true;

                // Counts are filled in before any download starts.
                UpdateFileCounts();
                //Start Bulk Download
                StartBulkDownLoad();
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while bindig controls", methodName), ex);
            }
        }

        /// <summary>
        /// To Start Bulk Download
        /// </summary>
        public string StartBulkDownLoad()
        {
            // Called from StartDownLoad and, when no monitor runs yet, from
            // StartDownLoadSecondInstance. It starts the first batch directly and then the
            // monitor.
            string methodName = "StartBulkDownLoad";
            try
            {
                int numberOfConcurrentDownloads;
                // An empty queue starts neither the first batch nor the monitor, and
                // IsMonitorStarted stays false.
                if (_downloadConcurrentQueue.Count > 0)
                {
                    // First throws InvalidOperationException when either key is missing. The
                    // exception is wrapped and rethrown.
                    var numberOfConcurrentDownloadsFromSetting = ldmSettingsList.Where(x => x.Settingskey == "NoOfConcurentDownloads").First().SettingsValue;
                    var maxNetworkConnection = ldmSettingsList.Where(x => x.Settingskey == "MaxNetworkConnections").First().SettingsValue;
                    // A value that does not parse gives 0 concurrent downloads. Take(0) starts
                    // nothing, and the monitor's count check never passes, so no file ever starts.
                    int.TryParse(numberOfConcurrentDownloadsFromSetting, out numberOfConcurrentDownloads);
                    int max;
                    int.TryParse(maxNetworkConnection, out max);
                    // Process-wide connection limit per host. DefaultConnectionLimit rejects 0 or
                    // less with ArgumentOutOfRangeException, which an unparsable setting would
                    // produce.
                    ServicePointManager.DefaultConnectionLimit = max;

                    // Takes the first N queue entries in order, containers included, and only the
                    // files among them start. With N = 3 and entries Container, File, File, File,
                    // two files start now and the monitor fills the third slot later.
                    var firstBatch = _downloadConcurrentQueue.Take(numberOfConcurrentDownloads);
                    foreach (var item in firstBatch)
                    {
                        if (!item.IsThreadRunning && item.Type == "File")
                        {
                            // A file already initiated is left alone unless it is marked for
                            // restart.
                            if (!item.IsInitiated || item.RestartFlag)
                            {
                                // Each worker gets its own token source. Cancelling it later
                                // inside DownloadFile does not interrupt the running task.
                                CancellationTokenSource readyToDownloadCancellationTokenSource = new CancellationTokenSource();
                                new TaskFactory().StartNew(() =>
                                {
                                    DownloadFile(item, readyToDownloadCancellationTokenSource);
                                });
                            }
                        }
                    }

                    // This source is local and never cancelled, so the monitor runs for the rest
                    // of the process.
                    CancellationTokenSource ts = new CancellationTokenSource();
                    // Tells StartDownLoadSecondInstance that a monitor already watches the queue.
                    IsMonitorStarted = true;

                    new TaskFactory().StartNew(() =>
                    {
                        // Waits 4 seconds first, so the first batch has set IsInitiated and
                        // IsThreadRunning before the monitor counts them.
                        System.Threading.Thread.Sleep(4000);
                        while (true)
                        {
                            // The count is the value parsed once in StartBulkDownLoad, so
                            // changing NoOfConcurentDownloads later does not affect a running
                            // monitor.
                            // Pause and container pause clear IsThreadRunning at once on the UI
                            // thread. A paused slot is therefore refilled at the next pass, even
                            // while its worker is still finishing the current chunk.
                            if (_downloadConcurrentQueue.Where(x => x.IsThreadRunning).ToList().Count() < numberOfConcurrentDownloads)
                            {
                                // A fresh token source for the file this pass may start.
                                CancellationTokenSource cts = new CancellationTokenSource();
                                Thread.Sleep(300);
                                // A file is eligible when it was never started or was marked for
                                // restart, and the user did not stop it. The field is read on each
                                // pass, so after ClearDownloads replaces the queue, the monitor
                                // sees the new one.
                                var eligibleFiles = _downloadConcurrentQueue.ToList().Where(x => x.Type == "File" && (!x.IsInitiated || x.RestartFlag) && !x.IsForcefulStop).ToList();
                                if (eligibleFiles.Count > 0)
                                {
                                    new TaskFactory().StartNew(() =>
                                    {
                                        // The first eligible file in queue order starts. The list
                                        // was read before the task runs.
                                        var download = eligibleFiles[0];
                                        if (download.Type == "File")
                                        {
                                            DownloadFile(download, cts);
                                        }
                                    }, cts.Token);

                                    // Gives the task just started time to enter DownloadFile and
                                    // set IsInitiated, so the next pass does not pick the same
                                    // eligibleFiles[0] again. As a result, new files start at least
                                    // 4.3 seconds apart (300 ms plus 4000 ms).
                                    Thread.Sleep(4000);
                                }
                                else
                                {
                                    if (!IsCountSame)
                                    {
                                        // When nothing is left to start, ShowClearDownload runs on
                                        // the UI thread. It calls GetFileProcessedStatus, which
                                        // sets IsCountSame to true once every file is processed,
                                        // and that stops these calls.
                                        this.Invoke(new EnableControlsCallBack(ShowClearDownload));
                                    }
                                }
                            }
                        }

                    }, ts.Token);

                }
                // The return value is always empty.
                return string.Empty;
            }
            catch (Exception ex)
            {
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while creating thresds for file download.", methodName), ex);
            }
        }

        /// <summary>
        /// To Pause Download
        /// </summary>
        /// <param name="downloadFilePauseBtn"></param>
        private void PauseDownload(Button downloadFilePauseBtn)
        {
            string methodName = "PauseDownload";
            try
            {
                // Finds the record whose PauseId equals the button name. ToList()[0] throws
                // ArgumentOutOfRangeException if none matches.
                var download = _downloadConcurrentQueue.Where(x => x.PauseId == downloadFilePauseBtn.Name).ToList()[0];
                // The worker sees IsPause after its current chunk. IsInitiated keeps the monitor
                // from restarting the file, and clearing IsThreadRunning frees its slot at once.
                download.IsPause = true;
                download.IsResume = false;
                download.IsInitiated = true;
                download.IsThreadRunning = false;
                download.DownloadFileStatus = "Paused";
                // A fresh Download is passed, so UpdateStatusMsg writes its status there. The real
                // record keeps "Paused" from above.
                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Paused", new Download());
                // Swaps the visible button in the row from Pause to Resume.
                this.Controls.Find(download.PauseId, true)[0].Visible = false;
                this.Controls.Find(download.ResumeId, true)[0].Visible = true;
                // Already on the UI thread, so Invoke runs UpdateFileCounts straight away.
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error occured in {0}", methodName), ex);
            }
        }

        /// <summary>
        /// To Resume Download
        /// </summary>
        /// <param name="downloadFileResumeBtn"></param>
        private void ResumeDownLoad(Button downloadFileResumeBtn)
        {
            string methodName = "ResumeDownLoad";

            try
            {
                // Finds the record whose ResumeId equals the button name.
                var download = _downloadConcurrentQueue.Where(x => x.ResumeId == downloadFileResumeBtn.Name).ToList()[0];

                // Only a file that is neither complete nor counted as running is queued again.
                // IsResume true makes DownloadFile send a Range request, and IsInitiated false
                // lets the monitor pick the file.
                if ((!download.DownloadComplete && !download.IsThreadRunning))
                {
                    download.StopFlag = download.IsPause = false;
                    download.IsResume = true;
                    download.IsInitiated = false;
                    download.DownloadFileStatus = "Queued";
                    // The label shows Queued, and the real record already holds "Queued" from
                    // above.
                    this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Queued", new Download());
                }
                this.Controls.Find(download.ResumeId, true)[0].Visible = false;
                this.Controls.Find(download.PauseId, true)[0].Visible = true;
                // Pause is shown but stays disabled until the worker's EnablePauseButtonOnResume
                // enables it when the file actually restarts.
                this.Controls.Find(download.PauseId, true)[0].Enabled = false;
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Error occured in {0}", methodName), ex);
            }
        }

        /// <summary>
        /// To Stop Download
        /// </summary>
        /// <param name="downloadFileCloseBtn"></param>
        private void StopDownLoad(Button downloadFileCloseBtn)
        {
            string methodName = "StopDownLoad";

            try
            {
                // Finds the record whose StopId equals the button name.
                var download = _downloadConcurrentQueue.Where(x => x.StopId == downloadFileCloseBtn.Name).ToList()[0];

                // The worker reads StopFlag after its next chunk. IsForcefulStop removes the file
                // from the monitor, from the counts and from the overall average.
                download.StopFlag = true;
                download.IsForcefulStop = true;
                download.DownloadFileStatus = "Cancelled";
                // The condition holds for every unfinished or paused file. Clearing IsPause keeps
                // ResumeAll, which selects entries by IsPause, from picking up a stopped file.
                if (download.PercentProgress < 100 || download.IsPause)
                {
                    download.IsPause = false;
                }

                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Cancelled", new Download());

                // Hides the row's active buttons and shows their disabled images.
                this.Invoke(new EnablePauseButton(ChangeControlsOnSingleCancelClick), download);

                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured in {0}", methodName), ex);
            }
        }

        /// <summary>
        /// Pause All
        /// </summary>
        private void PauseAll()
        {
            string methodName = "PauseAll";

            try
            {
                // Resume All takes Pause All's place.
                btnPauseAll.Visible = false;
                btnResumeAll.Visible = true;

                // Acts on entries that are not complete, cancelled or failed and are below 100
                // percent, containers included.
                _downloadConcurrentQueue.ToList().Where(s => s.DownloadFileStatus != "Download Complete Successfully" && s.DownloadFileStatus != "Cancelled" && s.DownloadFileStatus != "Failed" && s.PercentProgress < 100).ToList().ForEach(z =>
                {
                    if (z.Type == "File")
                    {
                        z.IsPause = true;
                        z.IsResume = false;
                        z.IsInitiated = true;
                        // Only files clear IsThreadRunning here, since only files ever run.
                        z.IsThreadRunning = false;
                        this.Controls.Find(z.PauseId, true)[0].Visible = false;
                        this.Controls.Find(z.ResumeId, true)[0].Visible = true;
                        // Stop stays enabled, so a paused file can still be cancelled.
                        this.Controls.Find(z.StopId, true)[0].Enabled = true;
                        // The status text is written directly, and DownloadFileStatus is left as
                        // it was. ResumeAll later checks this label text.
                        this.Controls.Find(z.ProgressMsg, true)[0].Text = "Paused";
                    }
                    else
                    {
                        z.IsPause = true;
                        z.IsResume = false;
                        z.IsInitiated = true;
                        this.Controls.Find(z.PauseId, true)[0].Visible = false;
                        this.Controls.Find(z.ResumeId, true)[0].Visible = true;
                        this.Controls.Find(z.StopId, true)[0].Enabled = true;
                    }
                });
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while pausing all download.", methodName), ex);
            }
        }

        /// <summary>
        /// To Resume All
        /// </summary>
        private void ResumeAll()
        {
            string methodName = "ResumeAll";

            try
            {
                btnPauseAll.Visible = true;
                btnResumeAll.Visible = false;

                // Container entries keep IsPause set; only their buttons swap.
                _downloadConcurrentQueue.Where(s => s.IsPause).ToList().ForEach(z =>
                {
                    // Files go back to the queue with IsResume set, so each restarts with a Range
                    // request from its BytesSize.
                    if (z.Type == "File")
                    {
                        z.StopFlag = false;
                        z.IsPause = false;
                        z.IsResume = true;
                        z.IsInitiated = false;

                        // Only rows whose label still reads Paused switch to Queued.
                        if (this.Controls.Find(z.ProgressMsg, true)[0].Text == "Paused")
                        {
                            this.Invoke(new StatusMsg(UpdateStatusMsg), z.ProgressMsg, "Queued", new Download());
                        }
                        this.Controls.Find(z.PauseId, true)[0].Visible = true;
                        this.Controls.Find(z.ResumeId, true)[0].Visible = false;
                        this.Controls.Find(z.StopId, true)[0].Enabled = true;
                    }
                    else
                    {
                        this.Controls.Find(z.PauseId, true)[0].Visible = true;
                        this.Controls.Find(z.ResumeId, true)[0].Visible = false;
                        this.Controls.Find(z.StopId, true)[0].Enabled = true;
                    }
                });
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), ex);
            }
        }

        /// <summary>
        /// To Stop All Downloads
        /// </summary>
        private void StopAllDownloads()
        {
            string methodName = "StopAllDownloads";

            try
            {
                // Shows Clear at once and sets IsCountSame, so the monitor stops calling
                // ShowClearDownload.
                btnClearDownloadlistfromlist.Visible = true;
                IsCountSame = true;
                if (_downloadConcurrentQueue != null && _downloadConcurrentQueue.Count > 0)
                {
                    // Same filter as PauseAll. Finished, cancelled and failed entries are left
                    // untouched.
                    _downloadConcurrentQueue.ToList().Where(x => x.DownloadFileStatus != "Download Complete Successfully" && x.DownloadFileStatus != "Cancelled" && x.DownloadFileStatus != "Failed" && x.PercentProgress < 100).ToList().ForEach(y =>
                    {
                        if (y.Type == "File")
                        {
                            y.StopFlag = true;
                            // IsForcefulStop removes the file from the monitor, the counts and the
                            // overall average.
                            y.IsForcefulStop = true;
                            y.DownloadFileStatus = "Cancelled";
                            if (y.PercentProgress < 100 || y.IsPause)
                            {
                                y.IsPause = false;
                            }
                            this.Invoke(new EnablePauseButton(ChangeControlsOnSingleCancelClick), y);
                            this.Invoke(new StatusMsg(UpdateStatusMsg), y.ProgressMsg, "Cancelled", new Download());
                        }
                        else
                        {
                            // Container rows only get their buttons swapped for the disabled
                            // images.
                            this.Invoke(new EnablePauseButton(ChangeControlsOnSingleCancelClick), y);
                        }
                    });
                }
                btnPauseAll.Visible = true;
                btnResumeAll.Visible = false;
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
                // The average is recomputed without the stopped files.
                UpdateProgressBar(_downloadConcurrentQueue);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), ex);
            }
        }

        /// <summary>
        /// To Start Download for Second Instance
        /// </summary>
        /// <param name="customerId"></param>
        private void StartDownLoadSecondInstance(string customerId)
        {
            // Runs on the UI thread, from OnMessageReceived, with the customer id sent by a later
            // launch. It appends rows to the existing list rather than rebuilding it.
            string methodName = "StartDownLoadSecondInstance";
            GenericConstants.BusinessProcessName = methodName;
            bool originalTopMost;

            try
            {
                // Cleared so the monitor can show the Clear button again once the new files are
                // processed.
                IsCountSame = false;
                //Enable All Control.
                btnPauseAll.Enabled = true;
                // Pause All, Resume All and Cancel are re-enabled and recoloured, undoing any
                // greying left by a finished or cancelled run.
                if (btnPauseAll.Enabled)
                {
                    btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
                }
                btnResumeAll.Enabled = true;
                if (btnResumeAll.Enabled)
                {
                    btnResumeAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
                }
                btnCancelAll.Enabled = true;
                if (btnCancelAll.Enabled)
                {
                    btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#494949");
                }

                // Clear is hidden because new work is arriving.
                btnClearDownloadlistfromlist.Visible = false;
                List<Download> containerResultList = businessLayer.GetContainerNameByCustomerId(customerId, false);
                // Row numbering continues after the existing entries, so new control names and
                // positions do not collide with them. With 5 entries present, the first new row is
                // row 5 at yPos 240. After ClearDownloads the queue is empty, and numbering
                // restarts at 0.
                int maxCounter = _downloadConcurrentQueue.Count();
                int rowIndex = maxCounter;
                int fileLengthCounter = maxCounter;
                if (containerResultList != null && containerResultList.Count > 0)
                {
                    foreach (var item in containerResultList.ToList())
                    {
                        Color rowcolor = rowIndex % 2 == 0 ? Color.FromArgb(255, 255, 255) : Color.FromArgb(228, 228, 228);

                        int yPos = 40 * (rowIndex + 1);
                        if (item.Type == "Container")
                        {
                            // Unlike the first build, a container row added here also gets a
                            // separator line above it.
                            Label lblContainerSeparator = new Label() { Location = new Point(0, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 1, UseWaitCursor = true, BorderStyle = BorderStyle.FixedSingle, ForeColor = Color.Red };
                            downloadPanel.Controls.Add(lblContainerSeparator);
                            Label lblSPC = new Label() { Name = "lblStatus" + rowIndex, Location = new Point(20, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Width = 100, TextAlign = ContentAlignment.MiddleCenter, BackColor = rowcolor, Font = new Font(font, LabelSize, FontStyle.Bold) };
                            downloadPanel.Controls.Add(lblSPC);
                            Label lblsecondlinelinecrl = new Label() { Name = "lblContainerSecondLineLine" + rowIndex, Location = new Point(150, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblsecondlinelinecrl);
                            Button btnPCPause = new Button { Name = "btnPause" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCPause.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey : Resources.pause_white;
                            btnPCPause.Click += new System.EventHandler(this.BtnPauseContainer_Click);

                            downloadPanel.Controls.Add(btnPCPause);
                            btnPCPause.FlatStyle = FlatStyle.Flat;
                            btnPCPause.FlatAppearance.BorderSize = 0;

                            Button btnPCPlay = new Button { Name = "btnResume" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCPlay.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey : Resources.resume_white;
                            btnPCPlay.Click += new System.EventHandler(this.BtnResumeContainer_Click);

                            downloadPanel.Controls.Add(btnPCPlay);
                            btnPCPlay.FlatStyle = FlatStyle.Flat;
                            btnPCPlay.FlatAppearance.BorderSize = 0;

                            Button btnPCClose = new Button { Name = "btnStop" + item.ParentId, Location = new Point(200, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPCClose.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey : Resources.cancel_white;
                            btnPCClose.Click += new System.EventHandler(this.BtnStopContainer_Click);

                            downloadPanel.Controls.Add(btnPCClose);
                            btnPCClose.FlatStyle = FlatStyle.Flat;
                            btnPCClose.FlatAppearance.BorderSize = 0;
                            btnPCClose.BackColor = btnPCClose.Parent.BackColor;

                            Button btnPauseContainerDisabled = new Button { Name = "btnPauseDisabled" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPauseContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey_disabled : Resources.pause_white_disabled;
                            downloadPanel.Controls.Add(btnPauseContainerDisabled);
                            btnPauseContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnPauseContainerDisabled.FlatAppearance.BorderSize = 0;

                            Button btnResumeContainerDisabled = new Button { Name = "btnResumeDisabled" + item.ParentId, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnResumeContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey_disabled : Resources.resume_white_disabled;
                            downloadPanel.Controls.Add(btnResumeContainerDisabled);
                            btnResumeContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnResumeContainerDisabled.FlatAppearance.BorderSize = 0;

                            Button btnStopContainerDisabled = new Button { Name = "btnStopDisabled" + item.ParentId, Location = new Point(200, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnStopContainerDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey_disabled : Resources.cancel_white_disabled;
                            downloadPanel.Controls.Add(btnStopContainerDisabled);
                            btnStopContainerDisabled.FlatStyle = FlatStyle.Flat;
                            btnStopContainerDisabled.FlatAppearance.BorderSize = 0;
                            btnStopContainerDisabled.BackColor = btnStopContainerDisabled.Parent.BackColor;

                            Label lblthirdlinelinecrl = new Label() { Name = "lblContainerThirdLineLine" + rowIndex, Location = new Point(240, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblthirdlinelinecrl);
                            Label lblItemcrl = new Label() { Name = "lblItem" + rowIndex, Location = new Point(280, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Data.Length > 40 ? item.Data.Substring(0, 40) + "..." : item.Data, Width = 300, BackColor = rowcolor, Font = new Font(font, 12F) };

                            downloadPanel.Controls.Add(lblItemcrl);

                            toolTipDownloadItem.SetToolTip(lblItemcrl, item.Data);

                            Label lblFourthlinelinecrl = new Label() { Name = "lblContainerFourthLineLine" + rowIndex, Location = new Point(600, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font("Bold", 10F) };
                            downloadPanel.Controls.Add(lblFourthlinelinecrl);
                            Label lblPercentcrl = new Label() { Name = "lblPercent" + rowIndex, Location = new Point(620, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Percent, Width = 60, TextAlign = ContentAlignment.MiddleCenter, BackColor = rowcolor, Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblPercentcrl);
                            Label lblFifthPline = new Label() { Name = "lblContainerFifthLine" + rowIndex, Location = new Point(690, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblFifthPline);
                            Button btnRetrycrl = new Button { Name = "btnRetryDownload" + rowIndex, Location = new Point(720, yPos + 10 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImage = Resources.retry_download, BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow, Visible = false };
                            downloadPanel.Controls.Add(btnRetrycrl);
                            btnRetrycrl.FlatStyle = FlatStyle.Flat;
                            btnRetrycrl.FlatAppearance.BorderSize = 0;
                            btnRetrycrl.BackColor = btnRetrycrl.Parent.BackColor;
                            Label lblComment = new Label() { Name = "lblComments" + rowIndex, Location = new Point(750, yPos + 8 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Comment, Width = 100, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblComment);
                            Label lblRowBackground = new Label() { Location = new Point(0, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 40, BackColor = rowcolor, UseWaitCursor = true };
                            downloadPanel.Controls.Add(lblRowBackground);
                            Label lblRowSeparator = new Label() { Location = new Point(0, yPos + 31 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 1, UseWaitCursor = true, BorderStyle = BorderStyle.FixedSingle, ForeColor = Color.Red };
                            downloadPanel.Controls.Add(lblRowSeparator);
                            fileLengthCounter++;
                        }
                        else
                        {
                            Label lblSPF = new Label() { Name = "lblStatus" + rowIndex, Location = new Point(40, yPos + downloadPanel.AutoScrollPosition.Y - 40), Width = 100, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblSPF);
                            Label lblsl = new Label() { Name = "lblSecondLineLine" + rowIndex, Location = new Point(150, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblsl);
                            Button btnPFPause = new Button { Name = "btnPause" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFPause.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey : Resources.pause_white;
                            btnPFPause.Click += new System.EventHandler(this.BtnPause_Click);

                            downloadPanel.Controls.Add(btnPFPause);
                            btnPFPause.FlatStyle = FlatStyle.Flat;
                            btnPFPause.FlatAppearance.BorderSize = 0;
                            Button btnPFPlay = new Button { Name = "btnResume" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFPlay.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey : Resources.resume_white;
                            btnPFPlay.Click += new System.EventHandler(this.BtnResume_Click);

                            downloadPanel.Controls.Add(btnPFPlay);
                            btnPFPlay.FlatStyle = FlatStyle.Flat;
                            btnPFPlay.FlatAppearance.BorderSize = 0;

                            Button btnPFClose = new Button { Name = "btnStop" + rowIndex, Location = new Point(200, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPFClose.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey : Resources.cancel_white;
                            btnPFClose.Click += new System.EventHandler(this.BtnStop_Click);

                            downloadPanel.Controls.Add(btnPFClose);
                            btnPFClose.FlatStyle = FlatStyle.Flat;
                            btnPFClose.FlatAppearance.BorderSize = 0;
                            btnPFClose.BackColor = btnPFClose.Parent.BackColor;

                            Button btnPauseDisabled = new Button { Name = "btnPauseDisabled" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            btnPauseDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.pause_grey_disabled : Resources.pause_white_disabled;
                            downloadPanel.Controls.Add(btnPauseDisabled);
                            btnPauseDisabled.FlatStyle = FlatStyle.Flat;
                            btnPauseDisabled.FlatAppearance.BorderSize = 0;

                            Button resumeDisabled = new Button { Name = "btnResumeDisabled" + rowIndex, Location = new Point(160, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 20, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            resumeDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.resume_grey_disabled : Resources.resume_white_disabled;
                            downloadPanel.Controls.Add(resumeDisabled);
                            resumeDisabled.FlatStyle = FlatStyle.Flat;
                            resumeDisabled.FlatAppearance.BorderSize = 0;

                            Button stopDisabled = new Button { Name = "btnStopDisabled" + rowIndex, Location = new Point(200, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow };
                            stopDisabled.BackgroundImage = rowIndex % 2 != 0 ? Resources.cancel_grey_disabled : Resources.cancel_white_disabled;
                            downloadPanel.Controls.Add(stopDisabled);
                            stopDisabled.FlatStyle = FlatStyle.Flat;
                            stopDisabled.FlatAppearance.BorderSize = 0;
                            stopDisabled.BackColor = stopDisabled.Parent.BackColor;

                            var lblthirdline = new Label() { Name = "lblThirdLineLine" + rowIndex, Location = new Point(240, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblthirdline);
                            var lblItem = new Label() { Name = "lblItem" + rowIndex, Location = new Point(280, yPos + 5 + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Data.Length > 40 ? item.Data.Substring(0, 40) + "..." : item.Data, Width = 300, BackColor = rowcolor, Font = new Font(font, 10F) };
                            downloadPanel.Controls.Add(lblItem);

                            toolTipDownloadItem.SetToolTip(lblItem, item.Data);
                            Label lblfourthline = new Label() { Name = "lblFourthLineLine" + rowIndex, Location = new Point(600, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]) };
                            downloadPanel.Controls.Add(lblfourthline);
                            Label lblPercent = new Label() { Name = "lblPercent" + rowIndex, Location = new Point(620, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Percent, Width = 60, Height = 30, BackColor = rowcolor, Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblPercent);
                            Label lblfifthline = new Label() { Name = "lblFifthLine" + rowIndex, Location = new Point(690, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Text = "", Width = 1, Height = 40, BackColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]), Font = new Font(font, LabelSize) };
                            downloadPanel.Controls.Add(lblfifthline);
                            Button btnRetry = new Button { Name = "btnRetryDownload" + rowIndex, Location = new Point(720, yPos + downloadPanel.AutoScrollPosition.Y - 40), BackgroundImage = Resources.retry_download, BackgroundImageLayout = ImageLayout.Center, FlatStyle = FlatStyle.Flat, Height = 16, Width = 16, TabStop = false, Cursor = Cursors.Arrow, Visible = false };
                            btnRetry.Click += new System.EventHandler(this.BtnRetryDownload_Click);

                            downloadPanel.Controls.Add(btnRetry);
                            btnRetry.FlatStyle = FlatStyle.Flat;
                            btnRetry.FlatAppearance.BorderSize = 0;
                            btnRetry.BackColor = btnRetry.Parent.BackColor;
                            Label lblComment = new Label() { Name = "lblComments" + rowIndex, Location = new Point(770, yPos + downloadPanel.AutoScrollPosition.Y - 40), Text = item.Comment, Width = 280, Font = new Font(font, LabelSize), BackColor = rowcolor };
                            downloadPanel.Controls.Add(lblComment);
                            Label lblRowBackground = new Label() { Location = new Point(0, yPos - 9 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 40, BackColor = rowcolor, UseWaitCursor = true };
                            downloadPanel.Controls.Add(lblRowBackground);
                            // The same separator rule, shifted by the existing entries. With 12
                            // present and 3 new, the last index is 3 + 12 - 1 = 14, so rows 12 and
                            // 13 get a separator and row 14 does not. With 4 present and 3 new,
                            // every row gets one.
                            if (fileLengthCounter <= 10 || (fileLengthCounter > 10 && fileLengthCounter != containerResultList.Count() + maxCounter - 1))
                            {
                                Label lblRowSeparator = new Label() { Location = new Point(0, yPos + 31 + downloadPanel.AutoScrollPosition.Y - 40), Width = 1055, Height = 1, UseWaitCursor = true, BorderStyle = BorderStyle.FixedSingle, ForeColor = Color.Red };
                                downloadPanel.Controls.Add(lblRowSeparator);
                            }
                            fileLengthCounter++;
                        }

                        // New rows go to FutureDownloadPath, so a change made only for future
                        // downloads applies here, while the rows from startup keep
                        // DownloadFolderPath.
                        string newFilePath = Path.Combine(Path.Combine(FutureDownloadPath, Regex.Replace(item.ContentFolderName, "[^0-9a-zA-Z]+", "-")), Path.GetFileName(item.Data));
                        // Records start with status "Queued" and IsSecondInstance set, which
                        // UpdateQueuedStatusForSecondInstance uses to relabel only these rows.
                        Download newDownload = new Download
                        {
                            Index = rowIndex,
                            ProgressMsg = "lblStatus" + rowIndex,
                            CheckId = "ChkFileName" + rowIndex,
                            ProgressId = "lblPercent" + rowIndex,
                            PauseId = item.Type == "Container" ? "btnPause" + item.ParentId : "btnPause" + rowIndex,
                            IsPause = false,
                            IsResume = false,
                            StopFlag = false,
                            ResumeId = item.Type == "Container" ? "btnResume" + item.ParentId : "btnResume" + rowIndex,
                            StopId = item.Type == "Container" ? "btnStop" + item.ParentId : "btnStop" + rowIndex,
                            StartId = "btnStartFile" + rowIndex,
                            IsChecked = false,
                            TimeRemaining = "lblTimeRemaining" + rowIndex,
                            UrlFile = item.DownLoadUrl,
                            Type = item.Type,
                            Data = item.Data,
                            YPosition = yPos,
                            Comment = "lblComments" + rowIndex,
                            OldDownloadPath = newFilePath,
                            DownloadPath = newFilePath,
                            ParentId = item.ParentId,
                            ContainerPath = Path.Combine(FutureDownloadPath, Regex.Replace(item.ContentFolderName, "[^0-9a-zA-Z]+", "-")),
                            RetryDownloadFileName = "btnRetryDownload" + rowIndex,
                            DownloadFileStatus = "Queued",
                            IsSecondInstance = true,
                            PauseIdDisabled = item.Type == "Container" ? "btnPauseDisabled" + item.ParentId : "btnPauseDisabled" + rowIndex,
                            ResumeDisabled = item.Type == "Container" ? "btnResumeDisabled" + item.ParentId : "btnResumeDisabled" + rowIndex,
                            StopDisabled = item.Type == "Container" ? "btnStopDisabled" + item.ParentId : "btnStopDisabled" + rowIndex,
                        };
                        newDownload.ContentFolderName = item.ContentFolderName;
                        newDownload.DownloadFileId = item.DownloadFileId;
                        newDownload.BaseFileName = item.BaseFileName;
                        _downloadConcurrentQueue.Enqueue(newDownload);

                        rowIndex++;
                    }
                }
                // Existing rows keep their current status text.
                UpdateQueuedStatusForSecondInstance();
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
                // The first launch had nothing to download, so nothing watches the queue yet.
                if (!IsMonitorStarted)
                {
                    // When a monitor already runs, it picks up the new files on its next pass,
                    // since they are not initiated.
                    StartBulkDownLoad();
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(String.Format(ex.Message, methodName), ex);
            }

            // Restores and raises the window after the rows are added. An exception above skips
            // this by rethrowing.
            if (WindowState == FormWindowState.Minimized)
                WindowState = FormWindowState.Normal;

            // get our initial TopMost value, we want to restore after our brief dalliance
            originalTopMost = TopMost;

            // if it's already true then there is no point in doing this
            if (!TopMost)
            {
                // Set it to true and then back to false
                TopMost = true;
                TopMost = originalTopMost;
            }
        }

        /// <summary>
        /// To Show WindowsNotification
        /// </summary>
        public void WindowsNotification()
        {
            // Shows a completion balloon. UpdateProgressBar calls it on every recalculation with
            // an average above 99, so the balloon can be raised repeatedly near the end.
            string methodName = "WindowsNotification";

            try
            {
                string title = "Learning Download Manager";
                string message = "Download Completed";
                // Reuses the tray icon for the balloon. Setting Visible undoes the hiding done by
                // notifyIcon_MouseDoubleClick.
                notifyIcon1.BalloonTipText = message;
                notifyIcon1.BalloonTipTitle = title;
                notifyIcon1.Icon = Resources.icon_download;
                notifyIcon1.Visible = true;

                // The argument is the balloon timeout in milliseconds.
                notifyIcon1.ShowBalloonTip(3);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), ex);
            }
        }

        /// <summary>
        /// To show notification for error downloads
        /// </summary>
        /// <param name="downloadFileName"></param>

        public void WindowsNotificationForErrorDownload(string downloadFileName)
        {
            // Balloon that names a failed file. LogDownloadException calls it from the worker task
            // after a final failure.
            string methodName = "WindowsNotificationForErrorDownload";

            try
            {
                string title = "Learning Download Manager";
                string message = "Download Failed for ";
                notifyIcon1.BalloonTipText = message + downloadFileName;
                notifyIcon1.BalloonTipTitle = title;
                notifyIcon1.Icon = Resources.icon_download;
                notifyIcon1.Visible = true;

                notifyIcon1.ShowBalloonTip(3);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");

                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while creating windows notification.", methodName), ex);
            }
        }

        /// <summary>
        /// To Update Progress Bar
        /// </summary>
        /// <param name="downloadList"></param>
        public void UpdateProgressBar(ConcurrentQueue<Download> downloadList)
        {
            // Runs on the UI thread. UpdateProgress calls it after each chunk, and the stop
            // handlers call it after stopping.
            string methodName = "UpdateProgressBar";
            // Only used to name the last visited entry in the error message.
            string urlFile = string.Empty;
            try
            {
                double avgPercent = 0;

                foreach (var item in downloadList)
                {
                    urlFile = item.DownLoadUrl;
                    // Adds the percents of files the user did not stop. Containers and stopped
                    // files are left out of both the sum and the count.
                    if (item.Type == "File" && !item.IsForcefulStop && item.PercentProgress > 0)
                    {
                        avgPercent += item.PercentProgress;
                    }
                }
                // The count includes files still at 0, so queued files pull the average down:
                // files at 50, 100 and 0 give 150 / 3 = 50.
                if (downloadList.Where(x => x.Type == "File" && !x.IsForcefulStop).ToList().Count > 0)
                {
                    avgPercent /= downloadList.Where(x => x.Type == "File" && !x.IsForcefulStop).ToList().Count;
                    // Convert.ToInt32 rounds half to even, so 50.5 shows 50 and 49.5 shows 50.
                    PercentProgressBar.Value = Convert.ToInt32(avgPercent);
                    lblOverAllProgress.Text = "Downloaded " + PercentProgressBar.Value.ToString() + "%";

                    // The average is a double, so it can pass 99 before every file reaches 100.
                    // Files at 100, 100 and 98 average 99.33, which already shows the completion
                    // balloon and disables the bulk buttons.
                    if (avgPercent > 99)
                    {
                        lblCurrentTransfers.Text = "No downloads in progress.";
                        lblCurrentTransfers.ForeColor = Color.Black;
                        WindowsNotification();
                        this.Invoke(new EnableControlsCallBack(DisableControls));
                    }
                    else
                    {
                        lblCurrentTransfers.Text = "Current transfers.";
                        lblCurrentTransfers.ForeColor = Color.Black;
                    }
                }
                else
                {
                    // When no file can be counted, for example because all were stopped, the label
                    // is emptied and the bar reset.
                    lblOverAllProgress.Text = "";
                    PercentProgressBar.Value = 0;
                    lblCurrentTransfers.Text = "No downloads in progress.";
                    lblCurrentTransfers.ForeColor = Color.Black;
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0} url {1}: Error occured while updating progress bar.", methodName, urlFile), ex);
            }
        }

        /// <summary>
        /// To Get queryString Parameters
        /// </summary>
        public void GetQueryStringParameters()
        {
            var methodName = "GetQueryStringParameters";
            try
            {
                // args[0] is the program path, so the last element is the final argument, or the
                // program path when no argument was given.
                string[] args = Environment.GetCommandLineArgs();

                if (args.Count() > 0)
                {
                    string querystring = args[args.Count() - 1];
                    // Worked example: "x=1234%7Cabc" decodes to "x=1234|abc". The text after the
                    // last "=" is "1234|abc", and the part before the first "|" becomes PartnerId
                    // "1234".
                    querystring = HttpUtility.UrlDecode(querystring);

                    if (!string.IsNullOrEmpty(querystring) && querystring.Contains("="))
                    {
                        var decodedArguments = querystring.Split('=');
                        if (decodedArguments.Count() > 0)
                        {
                            string argument = decodedArguments[decodedArguments.Count() - 1];
                            if (argument.Contains("|"))
                            {
                                string[] argumentParams = argument.Split('|');
                                // At least two parts are needed, so "1234|" still sets the id
                                // while "1234" alone leaves it unset.
                                if (argumentParams.Count() > 1)
                                {
                                    this.PartnerId = argumentParams[0];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while getting querystring.", methodName), ex);
            }
        }

        #region Set Path

        /// <summary>
        /// To Set The Defauly Folder Path
        /// </summary>
        private void SetDefaultFolderPath()
        {
            string methodName = "SetDefaultFolderPath";
            try
            {
                string selectedPath = string.Empty;

                // No saved future path means a first run, so the user is asked for a folder.
                if (string.IsNullOrEmpty(FutureDownloadPath))
                {
                    DialogResult result = getDefaultFolderPath.ShowDialog();
                    if (result == System.Windows.Forms.DialogResult.OK)
                    {
                        selectedPath = getDefaultFolderPath.SelectedPath;
                    }
                    else if (result == System.Windows.Forms.DialogResult.Cancel)
                    {
                        // Cancel falls back to the Downloads folder under the user profile. Any
                        // other dialog result leaves the path empty.
                        selectedPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
                        if (string.IsNullOrEmpty(selectedPath))
                        {
                            SetDefaultFolderPath();
                        }
                    }
                    // The chosen path becomes both the current and the future path.
                    DownloadFolderPath = selectedPath;
                    FutureDownloadPath = selectedPath;
                }
                else
                {
                    // On later starts the future path becomes the current one, so a change made
                    // only for future downloads takes full effect at the next launch.
                    DownloadFolderPath = FutureDownloadPath;
                    selectedPath = DownloadFolderPath;
                }

                // Builds a breadcrumb by joining the path's segments with " > ", so
                // "D:\Data\Files" shows as "D: > Data > Files". The label is rewritten for each
                // segment, and the final text is cut to 70 characters plus "..." when it is long
                // enough.
                if (!string.IsNullOrEmpty(selectedPath) && DownloadFolderPath.Contains('\\'))
                {
                    _currentDownloadPathToShow = string.Empty;
                    var values = selectedPath.Split('\\');
                    if (values.Count() > 0)
                    {
                        int i = 0;
                        foreach (var splittedPath in values)
                        {
                            if (i == 0)
                            {
                                _currentDownloadPathToShow += splittedPath;
                            }
                            else
                            {
                                _currentDownloadPathToShow += " > " + splittedPath;
                            }
                            lblCurrentPath.Text = NormalizeTheCurrentDownloadPath(_currentDownloadPathToShow, 70);
                            i++;
                        }

                        // The untruncated breadcrumb becomes the tooltip.
                        var pathToolTip = _currentDownloadPathToShow.TrimEnd('>');
                        lblCurrentPath.ForeColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]);
                        lblCurrentPath.Font = new Font(font, LabelSize);
                        toolTip.SetToolTip(lblCurrentPath, pathToolTip);
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured Setting the download path", methodName), ex);
            }
        }

        /// <summary>
        /// To show Normalise The Current Download Path
        /// </summary>
        /// <param name="input"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static string NormalizeTheCurrentDownloadPath(string input, int length)
        {
            // The cut happens at 70 or more characters. A 70-character text comes back whole with
            // "..." added, and a 75-character one comes back as its first 70 plus "...". A null
            // input throws NullReferenceException.
            if (input.Length >= length)
            {
                return input.Substring(0, length) + "...";
            }
            return input;
        }

        /// <summary>
        /// To Set New Folder Path
        /// </summary>
        private bool SetNewFolderPath()
        {
            // Returns true when a new path was stored. Returns false on Cancel, or when the chosen
            // folder equals the path it is compared with.
            string methodName = "SetNewFolderPath";
            bool returnData = true;
            try
            {
                string selectedPath = string.Empty;

                // Modal dialog that blocks until the user picks a folder or cancels.
                DialogResult result = changePathFb.ShowDialog();
                if (result == System.Windows.Forms.DialogResult.OK)
                {
                    selectedPath = changePathFb.SelectedPath;
                }
                else if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    returnData = false;
                    // The path label stays visible, so UpdatePath can show the previous text.
                    lblCurrentPath.Visible = true;
                }

                if (returnData)
                {
                    // IsPathChanged true means the call came from the popup with an option, and
                    // the option text must match exactly.
                    if (IsPathChanged)
                    {
                        if (ChangeOption == "Change path only for future downloads")
                        {
                            if (selectedPath == FutureDownloadPath)
                            {
                                MessageBox.Show("Selected path is same as existing path.Please select a different path.");
                                return false;
                            }
                            // Only the future path changes. Running and queued rows keep their
                            // targets, and StartDownLoadSecondInstance uses the new path.
                            FutureDownloadPath = selectedPath;
                        }
                        else if (ChangeOption == "Cancel and restart all downloads in new location")
                        {
                            if (selectedPath == DownloadFolderPath)
                            {
                                MessageBox.Show("Selected path is same as existing path.Please select a different path.");
                                return false;
                            }

                            // Both paths change, and the loader is shown when entries exist.
                            // HideLoaderMessage removes it at the start of the next DownloadFile.
                            DownloadFolderPath = selectedPath;
                            FutureDownloadPath = selectedPath;
                            if (_downloadConcurrentQueue.Count() > 0)
                                this.Invoke(new ShowLoaderDelegate(ShowLoaderMessage), "Processing please wait...");
                        }
                    }
                    else
                    {
                        // Without the popup, the folder is rejected when it equals either saved
                        // path. Otherwise both paths change.
                        if (selectedPath == DownloadFolderPath || selectedPath == FutureDownloadPath)
                        {
                            MessageBox.Show("Selected path is same as existing path.Please select a different path.");
                            return false;
                        }
                        DownloadFolderPath = selectedPath;
                        FutureDownloadPath = selectedPath;
                    }
                    
                    
                    // Builds the same breadcrumb as SetDefaultFolderPath.
                    if (!string.IsNullOrEmpty(selectedPath) && DownloadFolderPath.Contains('\\'))
                    {
                        _currentDownloadPathToShow = string.Empty;
                        var values = selectedPath.Split('\\');
                        if (values.Count() > 0)
                        {
                            int i = 0;
                            foreach (var splittedPath in values)
                            {
                                if (i == 0)
                                {
                                    _currentDownloadPathToShow += splittedPath;
                                }
                                else
                                {
                                    _currentDownloadPathToShow += " > " + splittedPath;
                                }
                                lblCurrentPath.Text = NormalizeTheCurrentDownloadPath(_currentDownloadPathToShow, 70);
                                i++;
                            }

                            var pathToolTip = _currentDownloadPathToShow.TrimEnd('>');
                            lblCurrentPath.ForeColor = System.Drawing.ColorTranslator.FromHtml(ConfigurationManager.AppSettings["ColourLabel"]);
                            lblCurrentPath.Font = new Font(font, LabelSize);
                            toolTip.SetToolTip(lblCurrentPath, pathToolTip);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured Setting the download path", methodName), ex);
            }
            return returnData;
        }
        #endregion

        #region Pause Download and Resume for Container Level

        /// <summary>
        /// To Pause Download For Container Level
        /// </summary>
        /// <param name="pauseContainerBtn"></param>
        private void PauseDownloadforContainerLevel(Button pauseContainerBtn)
        {
            string methodName = "PauseDownloadforContainerLevel";
            try
            {
                var containerId = pauseContainerBtn.Name;
                // Removes every non-digit from the button name to recover ParentId, so
                // "btnPause42" gives "42".
                containerId = Regex.Replace(containerId, "[^0-9]+", string.Empty);
                // Matches the container record and its files that share the ParentId. Finished,
                // cancelled and failed entries are skipped, and so is anything at 100 percent.
                _downloadConcurrentQueue.ToList().Where(x => x.ParentId == Convert.ToInt32(containerId) && x.DownloadFileStatus != "Download Complete Successfully" && x.DownloadFileStatus != "Cancelled" && x.DownloadFileStatus != "Failed" && x.PercentProgress < 100).ToList().ForEach(y =>
                {
                    // Files also get their status text. In both branches the container's buttons
                    // are the same container buttons, swapped again for each match.
                    if (y.Type == "File" && y.PercentProgress < 100)
                    {
                        y.IsPause = true;
                        y.IsResume = false;
                        y.IsInitiated = true;
                        y.IsThreadRunning = false;
                        y.DownloadFileStatus = "Paused";
                        this.Controls.Find(y.PauseId, true)[0].Visible = false;
                        this.Controls.Find(y.ResumeId, true)[0].Visible = true;
                        this.Controls.Find(y.ResumeId, true)[0].Enabled = true;
                        this.Controls.Find(y.ProgressMsg, true)[0].Text = "Paused";
                    }
                    else
                    {
                        y.IsPause = true;
                        y.IsResume = false;
                        y.IsInitiated = true;
                        y.IsThreadRunning = false;
                        y.DownloadFileStatus = "Paused";
                        this.Controls.Find(y.PauseId, true)[0].Visible = false;
                        this.Controls.Find(y.ResumeId, true)[0].Visible = true;
                        this.Controls.Find(y.ResumeId, true)[0].Enabled = true;
                    }
                });
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured Setting the download path", methodName), ex);
            }
        }

        /// <summary>
        /// To Resume Download For the Container Level
        /// </summary>
        /// <param name="resumeContainerbtn"></param>
        private void ResumeDownloadforContainerLevel(Button resumeContainerbtn)
        {
            string methodName = "ResumeDownloadforContainerLevel";
            try
            {
                var containerId = resumeContainerbtn.Name;
                containerId = Regex.Replace(containerId, "[^0-9]+", string.Empty);

                // Only entries still marked paused are touched, including the container record
                // itself.
                _downloadConcurrentQueue.ToList().Where(x => x.ParentId == Convert.ToInt32(containerId) && x.IsPause).ToList().ForEach(y =>
                {
                    // A paused, unfinished file is queued again with IsResume set, so it resumes
                    // with a Range request.
                    if (y.Type == "File" && y.PercentProgress < 100 && !y.DownloadComplete && y.IsPause)
                    {
                        y.StopFlag = y.IsPause = false;
                        y.IsResume = true;
                        y.IsInitiated = false;
                        y.DownloadFileStatus = "Queued";
                        if (this.Controls.Find(y.ProgressMsg, true)[0].Text == "Paused")
                        {
                            this.Invoke(new StatusMsg(UpdateStatusMsg), y.ProgressMsg, "Queued", new Download());
                        }
                        this.Controls.Find(y.PauseId, true)[0].Visible = true;
                        this.Controls.Find(y.ResumeId, true)[0].Visible = false;
                    }
                    else
                    {
                        // The container record keeps IsPause true, and only its buttons swap.
                        this.Controls.Find(y.PauseId, true)[0].Visible = true;
                        this.Controls.Find(y.ResumeId, true)[0].Visible = false;
                    }
                });
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured Setting the download path", methodName), ex);
            }
        }

        /// <summary>
        /// To Stop Download For the Container Level
        /// </summary>
        /// <param name="stopContainerbtn"></param>
        private void StopDownloadforContainerLevel(Button stopContainerbtn)
        {
            string methodName = "StopDownloadforContainerLevel";
            try
            {
                var containerId = stopContainerbtn.Name;
                containerId = Regex.Replace(containerId, "[^0-9]+", string.Empty);

                // Same selection as the container pause.
                _downloadConcurrentQueue.ToList().Where(x => x.ParentId == Convert.ToInt32(containerId) && x.DownloadFileStatus != "Download Complete Successfully" && x.DownloadFileStatus != "Cancelled" && x.DownloadFileStatus != "Failed" && x.PercentProgress < 100).ToList().ForEach(y =>
                {
                    if (y.Type == "File")
                    {
                        y.StopFlag = true;
                        y.IsForcefulStop = true;
                        y.DownloadFileStatus = "Cancelled";
                        if (y.PercentProgress < 100 || y.IsPause)
                        {
                            y.IsPause = false;
                        }
                        // Status first, then controls. StopAllDownloads uses the reverse order
                        // with the same result.
                        this.Invoke(new StatusMsg(UpdateStatusMsg), y.ProgressMsg, "Cancelled", new Download());
                        this.Invoke(new EnablePauseButton(ChangeControlsOnSingleCancelClick), y);
                    }
                    else
                    {
                        this.Invoke(new EnablePauseButton(ChangeControlsOnSingleCancelClick), y);
                    }
                });
                //Once the user cancels the download all the downloaded files will be deleted.
                businessLayer.DeleteFilesByCustomerIdAndContainerId(this.PartnerId, Convert.ToInt32(containerId));
                // Runs after the business layer was asked to delete this container's entries.
                // Running workers may still be finishing their current chunk at this point.
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
                UpdateProgressBar(_downloadConcurrentQueue);
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured Setting the download path", methodName), ex);
            }
        }
        #endregion

        #region Auto Retry

        /// <summary>
        /// To Retry The Download
        /// </summary>
        /// <param name="download"></param>
        public void AutoRetryDownload(Download download)
        {
            string methodName = "RetryDownload";
            try
            {
                // Retries stay silent while RetryCount is below MaxRetryCount. The record is reset
                // to zero bytes and marked not initiated, so the monitor starts it again from the
                // beginning. With MaxRetryCount 3, the first three failures retry silently and the
                // fourth is shown. A missing setting converts to 0 and allows no silent retry.
                if (download.RetryCount < maxRetryCount)
                {
                    ResetFlagOnFailDownloads(download);
                    download.IsInitiated = false;
                    download.IsThreadRunning = false;
                    // Counted after the reset, because ResetFlagOnFailDownloads does not touch
                    // RetryCount.
                    download.RetryCount++;
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: failed for the file {1}:", methodName, download.UrlFile), ex);
            }
        }
        #endregion

        #region Retry Failure Downloads And Child Control Logics
        /// <summary>
        /// To Show The Retry Download File
        /// </summary>
        /// <param name="download"></param>
        private void VisibleRetryDownloadFile(Download download)
        {
            string methodName = "VisibleRetryDownload";

            try
            {
                // Only a record already marked "Failed", as HandleDownloadFileException does
                // before invoking this, gets a retry button.
                if (download.DownloadFileStatus == "Failed")
                {
                    // Location is a struct, so the copy is changed and assigned back. The button
                    // goes to x 720, 3 pixels below the top of the comment label.
                    var loc = this.Controls.Find(download.Comment, true)[0].Location;
                    loc.X = 720;
                    loc.Y = loc.Y + 3;
                    this.Controls.Find(download.RetryDownloadFileName, true)[0].Location = loc;
                    this.Controls.Find(download.RetryDownloadFileName, true)[0].Visible = true;
                    this.Controls.Find(download.Comment, true)[0].Visible = true;
                }
                // The bulk restart button appears when more records carry RetryFlag than the
                // RetryAllFailedCount setting. With a setting of 2 it shows at the third failed
                // file. First throws when the key is missing.
                if (_downloadConcurrentQueue.Where(x => x.RetryFlag).Count() > Convert.ToInt32(ldmSettingsList.Where(y => y.Settingskey == "RetryAllFailedCount").First().SettingsValue))
                {
                    btnRestartFailureDownload.Visible = true;
                }
                else
                {
                    btnRestartFailureDownload.Visible = false;
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: failed for the file {1}:", methodName, download.UrlFile), ex);
            }
        }

        /// <summary>
        /// To Retry Download
        /// </summary>
        /// <param name="btn"></param>
        private void RetrySingleDownload(Button btn)
        {
            string methodName = "RetrySingleDownload";
            try
            {
                // The button name is the record's RetryDownloadFileName.
                var download = _downloadConcurrentQueue.Where(s => s.RetryDownloadFileName == btn.Name).FirstOrDefault();
                if (download == null)
                {
                    download = new Download();
                }
                // Shows Downloading at once. ResetFlagOnFailDownloads then clears the record's
                // status to empty.
                this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Downloading", download);

                // Zeroes bytes and size, so the retry downloads the whole file again rather than
                // resuming.
                ResetFlagOnFailDownloads(download);

                // IsInitiated false lets the monitor pick the file up. RetryCount is not reset, so
                // another failure is shown at once, without silent retries.
                download.IsInitiated = false;

                // Pause All and Resume All stay greyed until HideLoaderMessage re-enables them
                // when the retried file starts.
                btnPauseAll.Enabled = false;
                if (!btnPauseAll.Enabled)
                {
                    btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
                btnResumeAll.Enabled = false;
                if (!btnResumeAll.Enabled)
                {
                    btnResumeAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
                this.Controls.Find(download.RetryDownloadFileName, true)[0].Visible = false;
                this.Controls.Find(download.Comment, true)[0].Text = "";
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Retry Download Failed for the file {1}:", methodName, btn.Name), ex);
            }
        }

        /// <summary>
        /// To Restart Failure Downloads
        /// </summary>
        private void RestartFailureDownloads()
        {
            string methodName = "RestartFailureDownloads";
            try
            {
                // Every failed file is reset and relabelled Queued for the monitor. RetryCount
                // stays as it was, so another failure is shown directly.
                _downloadConcurrentQueue.ToList().Where(s => s.Type == "File" && s.DownloadFileStatus == "Failed").ToList().ForEach(y =>
                {
                    y.IsInitiated = false;
                    ResetFlagOnFailDownloads(y);
                    this.Controls.Find(y.RetryDownloadFileName, true)[0].Visible = false;
                    this.Controls.Find(y.Comment, true)[0].Text = "";
                    this.Controls.Find(y.ProgressMsg, true)[0].ForeColor = Color.Black;
                    this.Controls.Find(y.ProgressMsg, true)[0].Text = "Queued";
                });

            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception: {1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Disable Pause And Cancel
        /// </summary>
        public void DisableControls()
        {
            string methodName = "RestartFailureDownloads";

            try
            {
                // Called through Invoke from UpdateProgressBar once the average passes 99, and
                // greys the three bulk buttons.
                btnPauseAll.Enabled = false;
                if (!btnPauseAll.Enabled)
                {
                    btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
                btnResumeAll.Enabled = false;
                if (!btnResumeAll.Enabled)
                {
                    btnResumeAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
                btnCancelAll.Enabled = false;
                if (!btnCancelAll.Enabled)
                {
                    btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
                // Container rows' buttons are disabled too. File rows are handled one at a time
                // when each file completes.
                _downloadConcurrentQueue.ToList().Where(x => x.Type == "Container").ToList().ForEach(y =>
                {
                    this.Controls.Find(y.PauseId, true)[0].Enabled = false;
                    this.Controls.Find(y.ResumeId, true)[0].Enabled = false;
                    this.Controls.Find(y.StopId, true)[0].Enabled = false;
                });
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Update Files Count
        /// </summary>
        public void UpdateFileCounts()
        {
            string methodName = "UpdateFileCount";

            try
            {
                // Total counts every file, stopped ones included, while downloaded and remaining
                // leave stopped files out, and failed files count as remaining. With 10 files, 4
                // complete, 2 stopped and 4 others, the labels read 10, 4 and 4.
                var queueCount = _downloadConcurrentQueue.Where(x => x.Type == "File").Count();
                var downloadCompleteCount = _downloadConcurrentQueue.Where(x => x.DownloadFileStatus == "Download Complete Successfully" && x.Type == "File" && !x.IsForcefulStop).Count();
                var remainingFiles = _downloadConcurrentQueue.Where(x => x.DownloadFileStatus != "Download Complete Successfully" && x.Type == "File" && !x.IsForcefulStop).Count();
                lblTotalNoOffilesinQueueCount.Text = queueCount.ToString();
                lblNoOffilesDownloadedCount.Text = downloadCompleteCount.ToString();
                lblNooffilesRemainingCount.Text = remainingFiles.ToString();
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Clear DowndloadList From the List
        /// </summary>
        public void ClearDownloads()
        {
            string methodName = "ClearDownloads";
            try
            {
                // Greys Pause All and Resume All, asks the business layer to delete the partner's
                // entries, then removes every row.
                string initialCountToShow = "0";

                DisablePauseResume();
                //Once the user cancels the download all the downloaded files will be deleted.
                businessLayer.DeleteFilesByCustomerId(this.PartnerId);
                // Removes and disposes every runtime row; the header labels stay in HeaderPanel.
                downloadPanel.Controls.Cast<Control>().ToList().ForEach(control => control.Dispose());
                // Disposing a control already removes it from its parent, and Clear empties
                // anything left.
                downloadPanel.Controls.Clear();

                // Resets the bar and the count labels to their starting values.
                PercentProgressBar.Value = 0;

                lblNoOffilesDownloadedCount.Text = initialCountToShow;
                lblNooffilesRemainingCount.Text = initialCountToShow;
                lblTotalNoOffilesinQueueCount.Text = initialCountToShow;
                lblOverAllProgress.Text = "";
                // The Clear button hides itself. The monitor reads the queue replaced below on its
                // next pass. IsMonitorStarted stays true, so a later second-instance message
                // relies on that same monitor.
                btnClearDownloadlistfromlist.Visible = false;

                //Hide Retry Button
                btnRestartFailureDownload.Visible = false;

                //Reset Cola
                _downloadConcurrentQueue = new ConcurrentQueue<Download>();
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Enable Pause Button On Resume
        /// </summary>
        /// <param name="download"></param>
        public void EnablePauseButtonOnResume(Download download)
        {
            string methodName = "EnablePauseButtonOnResume";
            try
            {
                // Undoes the disabling done by ResumeDownLoad once the worker has restarted the
                // file.
                this.Controls.Find(download.PauseId, true)[0].Enabled = true;
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Handle Download File Exception
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="download"></param>
        /// <param name="methodName"></param>
        private void HandleDownloadFileException(Exception ex, Download download, string methodName)
        {
            string err;
            bool retryResumeAsFlag = false;
            // While retries remain, the failure is silent: the record is reset for a fresh start,
            // and nothing is shown or logged here.
            if (download.RetryCount < maxRetryCount)
            {
                AutoRetryDownload(download);
                return;
            }
            // A record already marked complete gets no failure display.
            if (download.DownloadFileStatus != "Download Complete Successfully")
            {
                // Marked Failed and flagged for the bulk restart count. IsInitiated stays true, so
                // the monitor does not start the file again.
                download.DownloadFileStatus = "Failed";
                download.RetryFlag = true;
                download.IsThreadRunning = false;
                this.Invoke(new EnablePauseButton(DisableControlsOnCompleteDownload), download);
                // The status code is found as text in the exception message. The codes are checked
                // in this order, and the first match decides. A WebException message for an error
                // response contains the code, such as (503).
                if (ex.Message.Contains("400"))
                {
                    err = "400: Please contact support team.";
                }
                else if (ex.Message.Contains("401"))
                {
                    err = "401: Please contact support team.";
                }
                else if (ex.Message.Contains("403"))
                {
                    err = "403: Please contact support team.";
                }
                else if (ex.Message.Contains("404"))
                {
                    err = "404: Please contact support team.";
                }
                else if (ex.Message.Contains("416"))
                {
                    // 416, 500, 501, 502, 504 and 599 show a retry button. 400, 401, 403, 404, 503
                    // and all other errors only show the message.
                    retryResumeAsFlag = true;
                    err = "416: Retry downloading.";
                }
                else if (ex.Message.Contains("500"))
                {
                    retryResumeAsFlag = true;
                    err = "500: Retry downloading.";
                }
                else if (ex.Message.Contains("501"))
                {
                    retryResumeAsFlag = true;
                    err = "501: Retry downloading.";
                }
                else if (ex.Message.Contains("502"))
                {
                    retryResumeAsFlag = true;
                    err = "502: Retry downloading.";
                }
                else if (ex.Message.Contains("503"))
                {
                    err = "503: Please rety after sometime.";
                }
                else if (ex.Message.Contains("504"))
                {
                    retryResumeAsFlag = true;
                    err = "504: Retry downloading.";
                }
                else if (ex.Message.Contains("599"))
                {
                    retryResumeAsFlag = true;
                    err = "599: Retry downloading.";
                }
                else if (ex.Message.Contains("The process cannot access the file"))
                {
                    err = "Please contact support team.";
                }
                else
                {
                    err = "Please contact support team.";
                }

                if (retryResumeAsFlag)
                {
                    this.Invoke(new VisibleRetryDownload(VisibleRetryDownloadFile), download);
                }

                // The message is written to the comment label, the status is set to Failed, the
                // error is reported, and the balloon is shown.
                LogDownloadException(ex, download, methodName, err);
                this.Invoke(new EnableControlsCallBack(UpdateFileCounts));
            }
        }

        /// <summary>
        /// To Log Download Exception
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="download"></param>
        /// <param name="methodName"></param>
        /// <param name="status"></param>
        private void LogDownloadException(Exception ex, Download download, string methodName, string status)
        {
            // Runs on the worker task, so both label updates go through Invoke. UpdateStatusMsg
            // writes "Failed" onto the real record.
            this.Invoke(new StatusMsg(UpdateErrorMsg), download.Comment, status, download);
            this.Invoke(new StatusMsg(UpdateStatusMsg), download.ProgressMsg, "Failed", download);
            // A new exception carries the original message, the method name and the URL for the
            // diagnostic report.
            Exception exception = new Exception(" Message:" + ex.Message + " Occured in" + methodName + "method for Url" + download.UrlFile);
            DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
            // The business layer receives the final Failed status.
            businessLayer.UpdateDownloadStatus(download, PartnerId);
            WindowsNotificationForErrorDownload(download.Data);
        }

        /// <summary>
        /// To Change Controls On Restrt Download
        /// </summary>
        /// <param name="download"></param>
        private void ChangeControlsOnRestartDownload(Download download)
        {
            string methodName = "ChangeControlsOnRestartDownload";
            try
            {
                // At the start of every run, the row shows Pause enabled, Resume hidden and Stop
                // enabled. The comment is emptied, which clears any earlier error text.
                this.Controls.Find(download.ResumeId, true)[0].Visible = false;
                this.Controls.Find(download.PauseId, true)[0].Visible = true;
                this.Controls.Find(download.StopId, true)[0].Enabled = true;
                this.Controls.Find(download.PauseId, true)[0].Enabled = true;
                this.Controls.Find(download.Comment, true)[0].Text = "";
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Update Queued Status For Second Instance
        /// </summary>
        private void UpdateQueuedStatusForSecondInstance()
        {
            string methodName = "UpdateQueuedStatusForSecondInstance";
            try
            {
                // Clearing IsSecondInstance makes sure each row is relabelled only once.
                _downloadConcurrentQueue.ToList().Where(x => x.Type == "File" && x.IsSecondInstance).ToList().ForEach(y =>
                {
                    this.Controls.Find(y.ProgressMsg, true)[0].Text = "Queued";
                    y.IsSecondInstance = false;
                });
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Update Queued Status
        /// </summary>
        private void UpdateQueuedStatus()
        {
            string methodName = "UpdateQueuedStatus";
            try
            {
                // Relabels every file row. StartDownLoad calls it before any download starts.
                _downloadConcurrentQueue.ToList().Where(x => x.Type == "File").ToList().ForEach(y =>
                {
                    this.Controls.Find(y.ProgressMsg, true)[0].Text = "Queued";
                });
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Show Clear Download
        /// </summary>
        private void ShowClearDownload()
        {
            string methodName = "ShowClearDownload";
            try
            {
                // Runs on the UI thread from the monitor when no file is left to start. It acts
                // only when every file is processed: it shows Clear, puts Pause All back in place
                // of Resume All, and greys all three bulk buttons.
                if (GetFileProcessedStatus())
                {
                    btnClearDownloadlistfromlist.Visible = true;
                    btnPauseAll.Visible = true;
                    btnResumeAll.Visible = false;
                    DisablePauseResume();
                    btnCancelAll.Enabled = false;
                    btnCancelAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
                }
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Get File Processed Status
        /// </summary>
        /// <returns></returns>
        private bool GetFileProcessedStatus()
        {
            // Because the three statuses are distinct, each of the seven conditions implies the
            // last one. The test therefore reduces to complete + cancelled + failed = total files.
            // Paused, queued, downloading and empty statuses keep it false. With no files, 0
            // equals 0, so an empty queue counts as processed.
            var countOfCompleteFile = _downloadConcurrentQueue.ToList().Where(x => x.Type == "File" && x.DownloadFileStatus == "Download Complete Successfully").Count();
            var countOfCancelledFile = _downloadConcurrentQueue.ToList().Where(x => x.Type == "File" && x.DownloadFileStatus == "Cancelled").Count();
            var countOfFailedFile = _downloadConcurrentQueue.ToList().Where(x => x.Type == "File" && x.DownloadFileStatus == "Failed").Count();
            var totalCount = _downloadConcurrentQueue.Where(x => x.Type == "File").Count();

            // Besides returning the result, it stores it in IsCountSame, which the monitor reads.
            IsCountSame = false;
            if (countOfCompleteFile == totalCount || countOfFailedFile == totalCount || countOfCancelledFile == totalCount
                || countOfCompleteFile + countOfFailedFile == totalCount || countOfCancelledFile + countOfFailedFile == totalCount
                || countOfCompleteFile + countOfCancelledFile == totalCount || countOfCompleteFile + countOfCancelledFile + countOfFailedFile == totalCount)
            {
                IsCountSame = true;
            }
            else
            {
                IsCountSame = false;
            }
            return IsCountSame;
        }

        /// <summary>
        /// To Disable Controls On Complete  Download
        /// </summary>
        /// <param name="download"></param>
        private void DisableControlsOnCompleteDownload(Download download)
        {
            string methodName = "DisableControlsOnCompleteDownload";
            try
            {
                // Hides the active buttons, so the disabled pause and stop images behind them
                // show, while the disabled resume image stays hidden. A container record carries
                // the container's names, so the whole container row changes.
                this.Controls.Find(download.PauseId, true)[0].Visible = false;
                this.Controls.Find(download.ResumeId, true)[0].Visible = false;
                this.Controls.Find(download.StopId, true)[0].Visible = false;
                this.Controls.Find(download.PauseId, true)[0].Enabled = false;
                this.Controls.Find(download.ResumeId, true)[0].Enabled = false;
                this.Controls.Find(download.StopId, true)[0].Enabled = false;
                this.Controls.Find(download.PauseIdDisabled, true)[0].Visible = true;
                this.Controls.Find(download.ResumeDisabled, true)[0].Visible = false;
                this.Controls.Find(download.StopDisabled, true)[0].Visible = true;
                this.Controls.Find(download.PauseIdDisabled, true)[0].Enabled = false;
                this.Controls.Find(download.StopDisabled, true)[0].Enabled = false;
                // Clears any error text left from an earlier attempt.
                this.Controls.Find(download.Comment, true)[0].Text = "";
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Reset Flag On Download Complete
        /// </summary>
        /// <param name="download"></param>
        private void ResetFlagOnDownloadComplete(Download download)
        {
            string methodName = "ResetFlagOnDownloadComplete";
            try
            {
                // Clears every control flag and IsForcefulStop, so a finished file counts in
                // UpdateFileCounts and in the average. OldDownloadPath now points to the completed
                // file for a later restart or stop.
                download.IsPause = false;
                download.IsResume = false;
                download.IsThreadRunning = false;
                download.DownloadComplete = true;
                download.RestartFlag = false;
                download.OldDownloadPath = download.DownloadPath;
                download.DownloadFileStatus = "Download Complete Successfully";
                download.IsForcefulStop = false;
                download.StopFlag = false;
                download.RetryFlag = false;
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Disable Pause Resume
        /// </summary>
        private void DisablePauseResume()
        {
            // Greys only Pause All and Resume All. Each caller handles Cancel itself.
            btnPauseAll.Enabled = false;
            if (!btnPauseAll.Enabled)
            {
                btnPauseAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
            }
            btnResumeAll.Enabled = false;
            if (!btnResumeAll.Enabled)
            {
                btnResumeAll.BackColor = System.Drawing.ColorTranslator.FromHtml("#D2D2D2");
            }
        }

        /// <summary>
        /// To Change Controls On Single Cancel Click
        /// </summary>
        /// <param name="download"></param>
        private void ChangeControlsOnSingleCancelClick(Download download)
        {
            string methodName = "ChangeControlsOnSingleCancelClick";
            try
            {
                // Same swap as DisableControlsOnCompleteDownload, except that the comment text is
                // kept and the disabled images' Enabled state is left alone.
                this.Controls.Find(download.PauseId, true)[0].Visible = false;
                this.Controls.Find(download.ResumeId, true)[0].Visible = false;
                this.Controls.Find(download.StopId, true)[0].Visible = false;
                this.Controls.Find(download.PauseId, true)[0].Enabled = false;
                this.Controls.Find(download.ResumeId, true)[0].Enabled = false;
                this.Controls.Find(download.StopId, true)[0].Enabled = false;
                this.Controls.Find(download.PauseIdDisabled, true)[0].Visible = true;
                this.Controls.Find(download.ResumeDisabled, true)[0].Visible = false;
                this.Controls.Find(download.StopDisabled, true)[0].Visible = true;
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }

        /// <summary>
        /// To Reset Flag On Fail Downloads
        /// </summary>
        /// <param name="download"></param>
        private void ResetFlagOnFailDownloads(Download download)
        {
            string methodName = "ResetFlagOnFailDownloads";
            try
            {
                // The status becomes empty, which GetFileProcessedStatus does not count as
                // processed, so the close and Clear checks wait for the retry.
                download.IsPause = false;
                download.IsResume = false;
                download.IsThreadRunning = false;
                download.DownloadComplete = false;
                download.RestartFlag = false;
                download.OldDownloadPath = download.DownloadPath;
                download.DownloadFileStatus = string.Empty;
                download.IsForcefulStop = false;
                download.StopFlag = false;
                download.RetryFlag = false;
                
                // Byte count, percent and size go to zero, and IsResume is false, so the next run
                // opens the file with Create or Truncate instead of appending. RetryCount is left
                // unchanged.
                download.BytesSize = 0;
                download.PercentProgress = 0;
                download.DownloadFileSize = 0;
            }
            catch (Exception ex)
            {
                ex.Data[Diagnostic.Methodkey] = methodName;
                DiagnosticInstance.HandleException(ex, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Error Occured in Method:{0}: Exception:{1}:", methodName, ex.Message), ex);
            }
        }
        #endregion

        #endregion LDM Method

        #region ISingleInstanceEnforcer Implementation

        /// <summary>
        /// Called by the single-instance library when a later launch sends a message. Off the UI
        /// thread the handler is marshalled with Invoke, and on it the same lambda runs directly. A
        /// message that is not a non-empty string shows an information box and stops there.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "This is correct since this handler method is the only one that deals with the interface.")]
        void ISingleInstanceEnforcer.OnMessageReceived(MessageEventArgs e)
        {
            // if we're not the UI thread then we need to fix that before we do anything
            if (InvokeRequired)
            {
                Invoke(new OnMessageReceivedInvoker(
                    eventArgs =>
                    {
                        // The "as string" cast gives null for any other type, which IsNullOrEmpty
                        // treats like an empty message.
                        string receivedMessage = eventArgs.Message as string;
                        const string NonTextualMessageMessage = "A non-textual message has been received.";
                        const string MessageFromNewInstanceMessage = "Message From New Instance";

                        if (String.IsNullOrEmpty(receivedMessage))
                        {
                            MessageBox.Show(NonTextualMessageMessage, MessageFromNewInstanceMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        WindowState = FormWindowState.Normal;
                        Show();

                        // The message text is used as the customer id for the new rows.
                        StartDownLoadSecondInstance(receivedMessage);
                    }), e);
            }
            else
            {
                new OnMessageReceivedInvoker(
                    eventArgs =>
                    {
                        string receivedMessage = eventArgs.Message as string;
                        const string NonTextualMessageMessage = "A non-textual message has been received.";
                        const string MessageFromNewInstanceMessage = "Message From New Instance";

                        if (String.IsNullOrEmpty(receivedMessage))
                        {
                            MessageBox.Show(NonTextualMessageMessage, MessageFromNewInstanceMessage, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            return;
                        }
                        WindowState = FormWindowState.Normal;
                        Show();
                        StartDownLoadSecondInstance(receivedMessage);
                    })(e);
            }
        }

        /// <summary>
        /// Nothing happens when a new instance is created. The work starts when its message
        /// arrives.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "object", Justification = "This is correct since this handler method is the only one that deals with the interface.")]
        void ISingleInstanceEnforcer.OnNewInstanceCreated(EventArgs e)
        {
        }

        #endregion ISingleInstanceEnforcer Implementation

        #region Template Methods

        /// <summary>
        /// Virtual method used to replace InstanceCallback/OnMessageReceived and Invoke abstraction seen previously.This is the default
        /// implemention which simply forwards the values to the enforcer's members.
        /// </summary>
        /// <remarks>
        /// This can be overriden in the base classes should the need arise, simply by not calling the base and implementing their own logic.
        /// </remarks>
        /// <param name="e"><see cref="MessageEventArgs"/> instance containing the event data.</param>
        protected virtual void OnMessageReceived(MessageEventArgs e)
        {
            ((ISingleInstanceEnforcer)this).OnMessageReceived(e);
        }

        /// <summary>
        /// Virtual method used to replace NewInstanceHandler and Invoke abstraction seen previously. This is the default
        /// implemention which simply forwards the values to the enforcer's members.
        /// </summary>
        /// <remarks>
        /// This can be overriden in the base classes should the need arise, simply by not calling the base and implementing their own logic.
        /// </remarks>
        /// <param name="e"><see cref="EventArgs"/> instance containing the event data.</param>
        protected virtual void OnNewInstanceCreated(EventArgs e)
        {
            ((ISingleInstanceEnforcer)this).OnNewInstanceCreated(e);
        }

        #endregion Template Methods

        #region Disposal

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // With disposing true, the designer components, including the tray icon and tooltip,
            // are released. base.Dispose then disposes the form's child controls, the runtime rows
            // among them.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LearningDownloadManager));
            this.notifyIcon1 = new System.Windows.Forms.NotifyIcon(this.components);
            this.PercentProgressBar = new System.Windows.Forms.ProgressBar();
            this.chkOverrideAllDownloads = new System.Windows.Forms.CheckBox();
            this.btnPauseAll = new System.Windows.Forms.Button();
            this.btnCancelAll = new System.Windows.Forms.Button();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.downloadPanel = new System.Windows.Forms.Panel();
            this.getDefaultFolderPath = new System.Windows.Forms.FolderBrowserDialog();
            this.panelDownloadpath = new System.Windows.Forms.Panel();
            this.lnkChange = new System.Windows.Forms.LinkLabel();
            this.lblCurrentPath = new System.Windows.Forms.Label();
            this.lblDownloadPath = new System.Windows.Forms.Label();
            this.lblCurrentTransfers = new System.Windows.Forms.Label();
            this.lblOverAllProgress = new System.Windows.Forms.Label();
            this.lblCopying = new System.Windows.Forms.Label();
            this.pnlCopy = new System.Windows.Forms.Panel();
            this.pbLoader = new System.Windows.Forms.PictureBox();
            this.lblLoaderMessage = new System.Windows.Forms.Label();
            this.changePathFb = new System.Windows.Forms.FolderBrowserDialog();
            this.HeaderPanel = new System.Windows.Forms.Panel();
            this.btnResumeAll = new System.Windows.Forms.Button();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.btnRestartFailureDownload = new System.Windows.Forms.Button();
            this.btnClearDownloadlistfromlist = new System.Windows.Forms.Button();
            this.TotalNoOfFilesinQueue = new System.Windows.Forms.Label();
            this.lblNoofFilesDownloaded = new System.Windows.Forms.Label();
            this.lblNoOffilesRemaining = new System.Windows.Forms.Label();
            this.lblTotalNoOffilesinQueueCount = new System.Windows.Forms.Label();
            this.lblNoOffilesDownloadedCount = new System.Windows.Forms.Label();
            this.lblNooffilesRemainingCount = new System.Windows.Forms.Label();
            this.lblWait = new System.Windows.Forms.Label();
            this.panelDownloadpath.SuspendLayout();
            this.pnlCopy.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoader)).BeginInit();
            this.SuspendLayout();
            // 
            // notifyIcon1
            // 
            this.notifyIcon1.BalloonTipText = "Learning Download Manager Still Running";
            this.notifyIcon1.BalloonTipTitle = "Learning Download Manager";
            this.notifyIcon1.Icon = ((System.Drawing.Icon)(resources.GetObject("notifyIcon1.Icon")));
            this.notifyIcon1.Text = "Learning Download Manager";
            this.notifyIcon1.Visible = true;
            this.notifyIcon1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            // 
            // PercentProgressBar
            // 
            this.PercentProgressBar.BackColor = System.Drawing.Color.FromArgb(16, 124, 16);
            this.PercentProgressBar.ForeColor = System.Drawing.Color.FromArgb(16, 124, 16);
            this.PercentProgressBar.Location = new System.Drawing.Point(21, 590);
            this.PercentProgressBar.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.PercentProgressBar.Name = "PercentProgressBar";
            this.PercentProgressBar.Size = new System.Drawing.Size(1041, 24);
            this.PercentProgressBar.TabIndex = 6;
            // 
            // chkOverrideAllDownloads
            // 
            this.chkOverrideAllDownloads.AutoSize = true;
            this.chkOverrideAllDownloads.Checked = true;
            this.chkOverrideAllDownloads.CheckState = System.Windows.Forms.CheckState.Checked;
            this.chkOverrideAllDownloads.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.chkOverrideAllDownloads.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.chkOverrideAllDownloads.Location = new System.Drawing.Point(917, 11);
            this.chkOverrideAllDownloads.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkOverrideAllDownloads.Name = "chkOverrideAllDownloads";
            this.chkOverrideAllDownloads.Size = new System.Drawing.Size(146, 19);
            this.chkOverrideAllDownloads.TabIndex = 7;
            this.chkOverrideAllDownloads.Text = "Overwrite Existing Files";
            this.toolTip.SetToolTip(this.chkOverrideAllDownloads, "Overwrite all the existing files");
            this.chkOverrideAllDownloads.UseVisualStyleBackColor = true;
            // 
            // btnPauseAll
            // 
            this.btnPauseAll.BackColor = System.Drawing.Color.FromArgb(73, 73, 73);
            this.btnPauseAll.FlatAppearance.BorderColor = System.Drawing.SystemColors.ActiveBorder;
            this.btnPauseAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnPauseAll.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnPauseAll.ForeColor = System.Drawing.Color.White;
            this.btnPauseAll.Location = new System.Drawing.Point(12, 498);
            this.btnPauseAll.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnPauseAll.Name = "btnPauseAll";
            this.btnPauseAll.Size = new System.Drawing.Size(81, 32);
            this.btnPauseAll.TabIndex = 8;
            this.btnPauseAll.Text = "Pause";
            this.btnPauseAll.UseVisualStyleBackColor = false;
            this.btnPauseAll.Click += new System.EventHandler(this.btnPauseAll_Click);
            // 
            // btnCancelAll
            // 
            this.btnCancelAll.BackColor = System.Drawing.Color.FromArgb(73, 73, 73);
            this.btnCancelAll.CausesValidation = false;
            this.btnCancelAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnCancelAll.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnCancelAll.ForeColor = System.Drawing.Color.White;
            this.btnCancelAll.Location = new System.Drawing.Point(111, 498);
            this.btnCancelAll.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnCancelAll.Name = "btnCancelAll";
            this.btnCancelAll.Size = new System.Drawing.Size(125, 32);
            this.btnCancelAll.TabIndex = 9;
            this.btnCancelAll.Text = "Cancel download";
            this.btnCancelAll.UseVisualStyleBackColor = false;
            this.btnCancelAll.Click += new System.EventHandler(this.btnCancelAll_Click);
            // 
            // downloadPanel
            // 
            this.downloadPanel.AutoScroll = true;
            this.downloadPanel.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.downloadPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.downloadPanel.Location = new System.Drawing.Point(11, 68);
            this.downloadPanel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.downloadPanel.Name = "downloadPanel";
            this.downloadPanel.Size = new System.Drawing.Size(1077, 421);
            this.downloadPanel.TabIndex = 10;
            // 
            // getDefaultFolderPath
            // 
            this.getDefaultFolderPath.Description = "Please select a default path for download.";
            // 
            // panelDownloadpath
            // 
            this.panelDownloadpath.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.panelDownloadpath.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelDownloadpath.Controls.Add(this.lnkChange);
            this.panelDownloadpath.Controls.Add(this.lblCurrentPath);
            this.panelDownloadpath.Controls.Add(this.lblDownloadPath);
            this.panelDownloadpath.ForeColor = System.Drawing.Color.Gray;
            this.panelDownloadpath.Location = new System.Drawing.Point(19, 630);
            this.panelDownloadpath.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelDownloadpath.Name = "panelDownloadpath";
            this.panelDownloadpath.Size = new System.Drawing.Size(586, 76);
            this.panelDownloadpath.TabIndex = 12;
            // 
            // lnkChange
            // 
            this.lnkChange.AutoSize = true;
            this.lnkChange.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.lnkChange.Location = new System.Drawing.Point(111, 9);
            this.lnkChange.Name = "lnkChange";
            this.lnkChange.Size = new System.Drawing.Size(56, 19);
            this.lnkChange.TabIndex = 2;
            this.lnkChange.TabStop = true;
            this.lnkChange.Text = "Change";
            this.lnkChange.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lnkChange_LinkClicked);
            // 
            // lblCurrentPath
            // 
            this.lblCurrentPath.AutoSize = true;
            this.lblCurrentPath.Location = new System.Drawing.Point(3, 38);
            this.lblCurrentPath.Name = "lblCurrentPath";
            this.lblCurrentPath.Size = new System.Drawing.Size(0, 13);
            this.lblCurrentPath.TabIndex = 1;
            // 
            // lblDownloadPath
            // 
            this.lblDownloadPath.AutoSize = true;
            this.lblDownloadPath.Font = new System.Drawing.Font("Segoe UI", 10F);
            this.lblDownloadPath.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblDownloadPath.Location = new System.Drawing.Point(3, 9);
            this.lblDownloadPath.Name = "lblDownloadPath";
            this.lblDownloadPath.Size = new System.Drawing.Size(103, 19);
            this.lblDownloadPath.TabIndex = 0;
            this.lblDownloadPath.Text = "Download path";
            // 
            // lblCurrentTransfers
            // 
            this.lblCurrentTransfers.AutoSize = true;
            this.lblCurrentTransfers.Font = new System.Drawing.Font("Segoe UI", 11F);
            this.lblCurrentTransfers.ForeColor = System.Drawing.Color.FromArgb(51, 51, 51);
            this.lblCurrentTransfers.Location = new System.Drawing.Point(7, 9);
            this.lblCurrentTransfers.Name = "lblCurrentTransfers";
            this.lblCurrentTransfers.Size = new System.Drawing.Size(117, 20);
            this.lblCurrentTransfers.TabIndex = 13;
            this.lblCurrentTransfers.Text = "Current transfers";
            // 
            // lblOverAllProgress
            // 
            this.lblOverAllProgress.AutoSize = true;
            this.lblOverAllProgress.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblOverAllProgress.Location = new System.Drawing.Point(18, 563);
            this.lblOverAllProgress.Name = "lblOverAllProgress";
            this.lblOverAllProgress.Size = new System.Drawing.Size(0, 20);
            this.lblOverAllProgress.TabIndex = 14;
            // 
            // lblCopying
            // 
            this.lblCopying.AutoSize = true;
            this.lblCopying.Location = new System.Drawing.Point(869, 498);
            this.lblCopying.Name = "lblCopying";
            this.lblCopying.Size = new System.Drawing.Size(0, 13);
            this.lblCopying.TabIndex = 15;
            // 
            // pnlCopy
            // 
            this.pnlCopy.Controls.Add(this.pbLoader);
            this.pnlCopy.Controls.Add(this.lblLoaderMessage);
            this.pnlCopy.Location = new System.Drawing.Point(422, 498);
            this.pnlCopy.Name = "pnlCopy";
            this.pnlCopy.Size = new System.Drawing.Size(428, 30);
            this.pnlCopy.TabIndex = 16;
            this.pnlCopy.Visible = false;
            // 
            // pbLoader
            // 
            this.pbLoader.Image = ((System.Drawing.Image)(resources.GetObject("pbLoader.Image")));
            this.pbLoader.Location = new System.Drawing.Point(0, 1);
            this.pbLoader.Name = "pbLoader";
            this.pbLoader.Size = new System.Drawing.Size(31, 32);
            this.pbLoader.TabIndex = 0;
            this.pbLoader.TabStop = false;
            this.pbLoader.WaitOnLoad = true;
            // 
            // lblLoaderMessage
            // 
            this.lblLoaderMessage.AutoSize = true;
            this.lblLoaderMessage.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLoaderMessage.Location = new System.Drawing.Point(37, 9);
            this.lblLoaderMessage.Name = "lblLoaderMessage";
            this.lblLoaderMessage.Size = new System.Drawing.Size(0, 17);
            this.lblLoaderMessage.TabIndex = 1;
            // 
            // changePathFb
            // 
            this.changePathFb.Description = "Please select the new path.";
            // 
            // HeaderPanel
            // 
            this.HeaderPanel.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.HeaderPanel.Location = new System.Drawing.Point(11, 37);
            this.HeaderPanel.Name = "HeaderPanel";
            this.HeaderPanel.Size = new System.Drawing.Size(1077, 33);
            this.HeaderPanel.TabIndex = 17;
            // 
            // btnResumeAll
            // 
            this.btnResumeAll.BackColor = System.Drawing.Color.FromArgb(73, 73, 73);
            this.btnResumeAll.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.btnResumeAll.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnResumeAll.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnResumeAll.ForeColor = System.Drawing.Color.White;
            this.btnResumeAll.Location = new System.Drawing.Point(11, 498);
            this.btnResumeAll.Name = "btnResumeAll";
            this.btnResumeAll.Size = new System.Drawing.Size(82, 32);
            this.btnResumeAll.TabIndex = 18;
            this.btnResumeAll.Text = "Resume";
            this.btnResumeAll.UseVisualStyleBackColor = false;
            this.btnResumeAll.Visible = false;
            this.btnResumeAll.Click += new System.EventHandler(this.btnResumeAll_Click);
            // 
            // toolTip
            // 
            this.toolTip.IsBalloon = true;
            // 
            // btnRestartFailureDownload
            // 
            this.btnRestartFailureDownload.BackColor = System.Drawing.Color.FromArgb(73, 73, 73);
            this.btnRestartFailureDownload.CausesValidation = false;
            this.btnRestartFailureDownload.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnRestartFailureDownload.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnRestartFailureDownload.ForeColor = System.Drawing.Color.White;
            this.btnRestartFailureDownload.Location = new System.Drawing.Point(254, 498);
            this.btnRestartFailureDownload.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnRestartFailureDownload.Name = "btnRestartFailureDownload";
            this.btnRestartFailureDownload.Size = new System.Drawing.Size(151, 32);
            this.btnRestartFailureDownload.TabIndex = 9;
            this.btnRestartFailureDownload.Text = "Restart failed downloads";
            this.btnRestartFailureDownload.UseCompatibleTextRendering = true;
            this.btnRestartFailureDownload.UseMnemonic = false;
            this.btnRestartFailureDownload.UseVisualStyleBackColor = true;
            this.btnRestartFailureDownload.Visible = false;
            this.btnRestartFailureDownload.Click += new System.EventHandler(this.btnRestartFailureDownload_Click);
            // 
            // btnClearDownloadlistfromlist
            // 
            this.btnClearDownloadlistfromlist.BackColor = System.Drawing.Color.FromArgb(73, 73, 73);
            this.btnClearDownloadlistfromlist.CausesValidation = false;
            this.btnClearDownloadlistfromlist.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.btnClearDownloadlistfromlist.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.btnClearDownloadlistfromlist.ForeColor = System.Drawing.Color.White;
            this.btnClearDownloadlistfromlist.Location = new System.Drawing.Point(856, 498);
            this.btnClearDownloadlistfromlist.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnClearDownloadlistfromlist.Name = "btnClearDownloadlistfromlist";
            this.btnClearDownloadlistfromlist.Size = new System.Drawing.Size(232, 32);
            this.btnClearDownloadlistfromlist.TabIndex = 9;
            this.btnClearDownloadlistfromlist.Text = "Clear downloaded files from list ";
            this.btnClearDownloadlistfromlist.UseCompatibleTextRendering = true;
            this.btnClearDownloadlistfromlist.UseMnemonic = false;
            this.btnClearDownloadlistfromlist.UseVisualStyleBackColor = true;
            this.btnClearDownloadlistfromlist.Visible = false;
            this.btnClearDownloadlistfromlist.Click += new System.EventHandler(this.btnClearDownloadlistfromlist_Click);
            // 
            // TotalNoOfFilesinQueue
            // 
            this.TotalNoOfFilesinQueue.AutoSize = true;
            this.TotalNoOfFilesinQueue.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.TotalNoOfFilesinQueue.Location = new System.Drawing.Point(646, 565);
            this.TotalNoOfFilesinQueue.Name = "TotalNoOfFilesinQueue";
            this.TotalNoOfFilesinQueue.Size = new System.Drawing.Size(104, 20);
            this.TotalNoOfFilesinQueue.TabIndex = 19;
            this.TotalNoOfFilesinQueue.Text = "Files in Queue:";
            // 
            // lblNoofFilesDownloaded
            // 
            this.lblNoofFilesDownloaded.AutoSize = true;
            this.lblNoofFilesDownloaded.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblNoofFilesDownloaded.Location = new System.Drawing.Point(795, 565);
            this.lblNoofFilesDownloaded.Name = "lblNoofFilesDownloaded";
            this.lblNoofFilesDownloaded.Size = new System.Drawing.Size(98, 20);
            this.lblNoofFilesDownloaded.TabIndex = 20;
            this.lblNoofFilesDownloaded.Text = "Downloaded:";
            // 
            // lblNoOffilesRemaining
            // 
            this.lblNoOffilesRemaining.AutoSize = true;
            this.lblNoOffilesRemaining.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblNoOffilesRemaining.Location = new System.Drawing.Point(947, 565);
            this.lblNoOffilesRemaining.Name = "lblNoOffilesRemaining";
            this.lblNoOffilesRemaining.Size = new System.Drawing.Size(83, 20);
            this.lblNoOffilesRemaining.TabIndex = 21;
            this.lblNoOffilesRemaining.Text = "Remaining:";
            // 
            // lblTotalNoOffilesinQueueCount
            // 
            this.lblTotalNoOffilesinQueueCount.AutoSize = true;
            this.lblTotalNoOffilesinQueueCount.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblTotalNoOffilesinQueueCount.Location = new System.Drawing.Point(747, 566);
            this.lblTotalNoOffilesinQueueCount.Name = "lblTotalNoOffilesinQueueCount";
            this.lblTotalNoOffilesinQueueCount.Size = new System.Drawing.Size(0, 20);
            this.lblTotalNoOffilesinQueueCount.TabIndex = 22;
            // 
            // lblNoOffilesDownloadedCount
            // 
            this.lblNoOffilesDownloadedCount.AutoSize = true;
            this.lblNoOffilesDownloadedCount.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblNoOffilesDownloadedCount.Location = new System.Drawing.Point(890, 565);
            this.lblNoOffilesDownloadedCount.Name = "lblNoOffilesDownloadedCount";
            this.lblNoOffilesDownloadedCount.Size = new System.Drawing.Size(0, 20);
            this.lblNoOffilesDownloadedCount.TabIndex = 23;
            // 
            // lblNooffilesRemainingCount
            // 
            this.lblNooffilesRemainingCount.AutoSize = true;
            this.lblNooffilesRemainingCount.Font = new System.Drawing.Font("Segoe UI", 11.25F);
            this.lblNooffilesRemainingCount.Location = new System.Drawing.Point(1026, 566);
            this.lblNooffilesRemainingCount.Name = "lblNooffilesRemainingCount";
            this.lblNooffilesRemainingCount.Size = new System.Drawing.Size(0, 20);
            this.lblNooffilesRemainingCount.TabIndex = 24;
            // 
            // lblWait
            // 
            this.lblWait.AutoSize = true;
            this.lblWait.Font = new System.Drawing.Font("Segoe UI", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblWait.Location = new System.Drawing.Point(462, 503);
            this.lblWait.Name = "lblWait";
            this.lblWait.Size = new System.Drawing.Size(172, 19);
            this.lblWait.TabIndex = 25;
            this.lblWait.Text = "Processing please wait...";
            this.lblWait.Visible = false;
            // 
            // LearningDownloadManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.ButtonHighlight;
            this.ClientSize = new System.Drawing.Size(1103, 732);
            this.Controls.Add(this.lblWait);
            this.Controls.Add(this.lblNooffilesRemainingCount);
            this.Controls.Add(this.lblNoOffilesDownloadedCount);
            this.Controls.Add(this.lblTotalNoOffilesinQueueCount);
            this.Controls.Add(this.lblNoOffilesRemaining);
            this.Controls.Add(this.lblNoofFilesDownloaded);
            this.Controls.Add(this.TotalNoOfFilesinQueue);
            this.Controls.Add(this.btnResumeAll);
            this.Controls.Add(this.pnlCopy);
            this.Controls.Add(this.lblCopying);
            this.Controls.Add(this.HeaderPanel);
            this.Controls.Add(this.lblOverAllProgress);
            this.Controls.Add(this.lblCurrentTransfers);
            this.Controls.Add(this.panelDownloadpath);
            this.Controls.Add(this.downloadPanel);
            this.Controls.Add(this.btnClearDownloadlistfromlist);
            this.Controls.Add(this.btnRestartFailureDownload);
            this.Controls.Add(this.btnCancelAll);
            this.Controls.Add(this.btnPauseAll);
            this.Controls.Add(this.chkOverrideAllDownloads);
            this.Controls.Add(this.PercentProgressBar);
            this.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.Name = "LearningDownloadManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Download Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.LearningDownloadManager_FormClosing);
            this.Load += new System.EventHandler(this.LearningDownloadManager_Load);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.notifyIcon_MouseDoubleClick);
            this.panelDownloadpath.ResumeLayout(false);
            this.panelDownloadpath.PerformLayout();
            this.pnlCopy.ResumeLayout(false);
            this.pnlCopy.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pbLoader)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
