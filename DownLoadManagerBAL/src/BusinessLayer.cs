/*
 * Provides the business layer that the download manager calls for database work and for local file
 * and folder housekeeping. Most database methods pass their arguments straight to the injected
 * IDataAccess and return its result. When that call throws a SqlException or
 * DownLoadManagerException, the method tags the exception with its name, logs it through
 * IDiagnostic and rethrows it wrapped in a new DownLoadManagerException. The file-system methods
 * catch every exception and wrap it the same way. StopAllDownLoad resets each queued Download in
 * place and fills the three path fields that DeleteOldFilesWhenDownloadRestarted later reads to
 * move a file into its new container folder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DownLoadManagerDAL;
using DownLoadManagerEntities;
using System.Text.RegularExpressions;
using System.Collections.Concurrent;
using DownLoadManager.Diagnostics;
using System.IO;

namespace DownLoadManagerBAL
{
    /// <summary>
    /// Contract that callers use, so a different IDataAccess or diagnostic can be supplied through
    /// BusinessLayer's constructor without changing callers.
    /// </summary>
    public interface IBusinessLayer
    {
        /// <summary>
        /// isFirst defaults to false and is handed unchanged to the data layer, which alone decides
        /// what it changes in the returned list.
        /// </summary>
        List<Download> GetContainerNameByCustomerId(string customerId, bool isFirst = false);
        int UpdateDownloadStatus(Download downloadFile, string partnerId);
        List<DownloadSettings> GetLdmSettings();
        void DeleteOldFilesWhenDownloadRestarted(Download file);
        long AvailableDiskSpace(string drive);
        void CreateDirectory(string path);
        void DeleteFile(string path);
        void DeleteDirectory(string directory);
        void StopAllDownLoad(ConcurrentQueue<Download> downloadConcurrentQueue, string downloadPath);
        int DeleteFilesByCustomerId(string customerId);
        int UpdateDownloadQueueStatusForRemovedFiles(string customerId);
        int DeleteFilesByCustomerIdAndContainerId(string customerId, int containerId);
        string GetAuthToken();
    }

    /// <summary>
    /// Holds no state of its own beyond the two injected collaborators, so one instance can serve
    /// several callers as long as those collaborators allow it.
    /// </summary>
    public class BusinessLayer : IBusinessLayer
    {
        /// <summary>
        /// Target of every database call; set only in the constructor and never checked for null,
        /// so a null here surfaces as a NullReferenceException on first use.
        /// </summary>
        private IDataAccess dataAccess;
        /// <summary>
        /// Receives every caught exception before it is rethrown, so each failure is logged once at
        /// this layer.
        /// </summary>
        private IDiagnostic DiagnosticInstance;
       
        /// <summary>
        /// Stores both dependencies as given; nothing is opened or validated here.
        /// </summary>
        public BusinessLayer(IDataAccess dalLayer,IDiagnostic diagnostic)
        {
            dataAccess = dalLayer;
            DiagnosticInstance = diagnostic;
        }

        /// <summary>
        /// Get Container Name By Customer Id
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public List<Download> GetContainerNameByCustomerId(string customerId, bool isFirst = false)
        {
            // Only SqlException and DownLoadManagerException are caught below; any other exception
            // from the data layer passes to the caller unwrapped and is not logged here.
            string BalMethodName = "GetContainerNameByFileID";
            List<Download> list;
            try
            {
                list = dataAccess.GetContainerNameByCustomerId(customerId, isFirst);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                // The method name is written into the exception's Data before logging, so the
                // diagnostic handler and anyone inspecting the inner exception can see which
                // business method failed.
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                // The original exception becomes the inner exception, so the caller always
                // receives a DownLoadManagerException with the database error still attached.
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return list;
        }

        /// <summary>
        /// Update Download Status
        /// </summary>
        /// <param name="downloadFile"></param>
        /// <param name="partnerId"></param>
        /// <returns></returns>
        public int UpdateDownloadStatus(Download downloadFile, string partnerId)
        {
            // Returns the data layer's count unchanged; this layer does not treat zero as an
            // error, so callers must check it themselves.
            string BalMethodName = "UpdateDownloadStatus"; int updatedRow;
            try
            {
                updatedRow = dataAccess.UpdateDownloadStatus(downloadFile, partnerId);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return updatedRow;
        }

        /// <summary>
        /// Get LDM Settings
        /// </summary>
        /// <returns></returns>
        public List<DownloadSettings> GetLdmSettings()
        {
            // The settings list comes straight from the data layer; nothing here caches it, so
            // each call hits the database again.
            string BalMethodName = "GetLdmSettings";
            List<DownloadSettings> ldmSettingsList;
            try
            {
                ldmSettingsList = dataAccess.GetLdmSettings();
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return ldmSettingsList;
        }

        /// <summary>
        /// Delete Old File
        /// </summary>
        /// <param name="file"></param>
        public void DeleteOldFilesWhenDownloadRestarted(Download file)
        {
            // Reads ContainerPath, OldDownloadPath and DownloadPath, which StopAllDownLoad fills
            // for each queued item, so that method or an equivalent must run first.
            string BalMethodName = "DeleteOldFilesWhenDownloadRestarted";
            try
            {
                // Makes sure the destination folder exists before the copy below, which would
                // otherwise fail for a new container name.
                if (!Directory.Exists(file.ContainerPath))
                {
                    Directory.CreateDirectory(file.ContainerPath);
                }

                // The file is moved only when the old copy exists and the new one does not, so a
                // repeated call never overwrites a file already at the new path.
                if (File.Exists(file.OldDownloadPath) && !File.Exists(file.DownloadPath))
                {
                    // Copy followed by delete acts as a move; if the copy throws, the old file
                    // stays in place and the catch below wraps the error.
                    File.Copy(file.OldDownloadPath, file.DownloadPath);
                    File.Delete(file.OldDownloadPath);
                }

                // The old folder is removed only when it holds no files; GetFiles counts files
                // alone, so a folder that still holds subfolders reaches Directory.Delete and,
                // being non-empty, makes it throw.
                string directory = Path.GetDirectoryName(file.OldDownloadPath);
                if (Directory.Exists(directory) && Directory.GetFiles(directory).Count() == 0)
                {
                    Directory.Delete(directory);
                }
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
        }

        /// <summary>
        /// Check Available Disk Space
        /// </summary>
        /// <param name="drive"></param>
        /// <returns></returns>
        public long AvailableDiskSpace(string drive)
        {
            // Returns 0 when no ready drive has a matching name, so callers cannot tell a full
            // drive from an unknown or unready one.
            long freeSpace = 0;
            foreach (DriveInfo d in DriveInfo.GetDrives())
            {
                if (d.IsReady == true)
                {
                    // The name must match DriveInfo.Name exactly, which includes the trailing
                    // separator on Windows: "C:\" matches the system drive, while "C:" finds
                    // nothing and the result stays 0.
                    if (d.Name == drive)
                    {
                        freeSpace = d.AvailableFreeSpace;
                    }
                }
            }
            return freeSpace;
        }

        /// <summary>
        /// Create directory if not exist
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            // Creating a folder that already exists is skipped, so repeated calls with the same
            // path are harmless.
            string BalMethodName = "CreateDirectory";
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(path);
                }
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
        }

        /// <summary>
        /// Delete the file if it exists
        /// </summary>
        /// <param name="path"></param>
        public void DeleteFile(string path)
        {
            // A missing file is not an error; only failures from File.Exists or File.Delete reach
            // the catch.
            string BalMethodName = "DeleteFile";
            try
            {
                if (File.Exists(path))
                {
                    File.Delete(path);
                }
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
        }

        /// <summary>
        /// Delete Directory
        /// </summary>
        /// <param name="directory"></param>
        public void DeleteDirectory(string directory)
        {
            // Only an existing folder with no files is deleted; a folder that still has files is
            // left alone without an error.
            string BalMethodName = "DeleteDirectory";
            try
            {
                if (Directory.Exists(directory) && Directory.GetFiles(directory).Count() == 0)
                {
                    Directory.Delete(directory);
                }
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
        }

        /// <summary>
        /// Stop all active download
        /// </summary>
        /// <param name="downloadConcurrentQueue"></param>
        /// <param name="downloadPath"></param>
        public void StopAllDownLoad(ConcurrentQueue<Download> downloadConcurrentQueue, string downloadPath)
        {
            // Works on the Download objects inside the queue and never dequeues them, so the queue
            // keeps every item with its flags and paths reset.
            string BalMethodName = "StopAllDownLoad";
            try
            {
                // Enumerating a ConcurrentQueue walks a snapshot, so items enqueued by other
                // threads during this loop are not visited.
                if (downloadConcurrentQueue.Count() != 0)
                {
                    foreach (Download download in downloadConcurrentQueue)
                    {

                        // Remove Special Character from Folder Name 
                        string containerPath = Path.Combine(downloadPath, Regex.Replace(download.ContentFolderName, @"[^0-9a-zA-Z]+", "-"));
                        // In containerPath above, each run of characters other than ASCII letters
                        // and digits becomes one hyphen, e.g. "Intro to C# (Part 1)" turns into
                        // "Intro-to-C-Part-1-".
                        string downloadPathLocation;
                        // Without a source path in Data there is no file name to place in the
                        // container, so DownloadPath is set to an empty string.
                        if (!String.IsNullOrEmpty(download.Data))
                        {
                            downloadPathLocation = Path.Combine(containerPath, Path.GetFileName(download.Data));
                        }
                        else
                        {
                            downloadPathLocation = "";
                        }

                        // The current path is saved as OldDownloadPath before it is replaced,
                        // which is what lets DeleteOldFilesWhenDownloadRestarted find and move the
                        // existing file.
                        download.OldDownloadPath = download.DownloadPath;
                        download.DownloadPath = downloadPathLocation;
                        download.ContainerPath = containerPath;

                        // Make Restart flag true
                        if (download.DownloadComplete)
                        {
                            // Completed downloads are only flagged for restart here; their other
                            // flags change only if a later branch also matches.
                            download.RestartFlag = true;
                        }

                        // The state checks run in sequence, and earlier branches change the flags
                        // read by later ones. A failed download ends with IsPause and
                        // IsForcefulStop false, so the later pause and forced-stop branches do not
                        // fire again for it.
                        if (download.DownloadFileStatus == "Failed")
                        {
                            download.IsInitiated = false;
                            download.IsPause = false;
                            download.DownloadFileSize = 0;
                            download.BytesSize = 0;
                            download.StopFlag = true;
                            download.IsForcefulStop = false;
                            download.PercentProgress = 0;
                        }

                        // Unlike the other branches this one leaves IsInitiated as it was, and
                        // because it clears IsPause and IsForcefulStop, the two branches that
                        // would reset IsInitiated are skipped for a running item.
                        if (download.IsThreadRunning)
                        {
                            download.IsPause = false;
                            download.DownloadFileSize = 0;
                            download.BytesSize = 0;
                            download.StopFlag = true;
                            download.IsForcefulStop = false;
                            download.PercentProgress = 0;
                        }

                        if (download.IsPause)
                        {
                            download.IsInitiated = false;
                            download.IsPause = false;
                            download.DownloadFileSize = 0;
                            download.BytesSize = 0;
                            download.StopFlag = true;
                            download.IsForcefulStop = false;
                            download.PercentProgress = 0;
                        }

                        // Every earlier branch clears IsForcefulStop, so this fires only for a
                        // forced stop that matched none of the states above.
                        if (download.IsForcefulStop)
                        {
                            download.IsInitiated = false;
                            download.IsPause = false;
                            download.DownloadFileSize = 0;
                            download.BytesSize = 0;
                            download.StopFlag = true;
                            download.IsForcefulStop = false;
                            download.PercentProgress = 0;
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
        }

        /// <summary>
        /// Delete Files By Customer Id
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public int DeleteFilesByCustomerId(string customerId)
        {
            // Returns the data layer's count of affected rows unchanged; no files on disk are
            // touched by this call.
            string BalMethodName = "DeleteFilesByCustomerID";
            int deleted;
            try
            {
                deleted = dataAccess.DeleteFilesByCustomerId(customerId);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return deleted;
        }

        /// <summary>
        /// Update Download Queue Status For Removed Files
        /// </summary>
        /// <param name="customerId"></param>
        /// <returns></returns>
        public int UpdateDownloadQueueStatusForRemovedFiles(string customerId)
        {
            // Returns the number of rows the data layer reports as updated for this customer, with
            // failures wrapped the same way as the other database calls.
            string BalMethodName = "UpdateDownloadQueueStatusForRemovedFiles";
            int updated;
            try
            {
                updated = dataAccess.UpdateDownloadQueueStatusForRemovedFiles(customerId);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return updated;
        }

        /// <summary>
        /// Delete Files By Customer Id And ContainerId
        /// </summary>
        /// <param name="customerId"></param>
        /// <param name="containerId"></param>
        /// <returns></returns>
        public int DeleteFilesByCustomerIdAndContainerId(string customerId, int containerId)
        {
            // Narrows deletion to one container for the customer and returns the data layer's
            // count unchanged.
            string BalMethodName = "DeleteFilesByCustomerIDAndContainerID";
            int deleted;
            try
            {
                deleted = dataAccess.DeleteFilesByCustomerIdAndContainerId(customerId, containerId);
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return deleted;
        }

        /// <summary>
        /// Get download Auth token
        /// </summary>
        /// <returns></returns>
        public string GetAuthToken()
        {
            // The token string is returned as the data layer gives it; a null or empty value is
            // passed on to the caller without checks.
            string BalMethodName = "GetAuthToken";
            string token;
            try
            {
                token = dataAccess.GetAuthToken();
            }
            catch (System.Data.SqlClient.SqlException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB ", BalMethodName), exception);
            }
            catch (DownLoadManagerException exception)
            {
                exception.Data[Diagnostic.Methodkey] = BalMethodName;
                DiagnosticInstance.HandleException(exception, BalMethodName, "Learning Download Manager");
                throw new DownLoadManagerException(String.Format("Method:{0}: Error occured while accessing DB", BalMethodName), exception);
            }
            return token;
        }
    }
}
