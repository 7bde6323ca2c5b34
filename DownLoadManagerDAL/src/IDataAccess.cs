using DownLoadManagerEntities;
using System.Collections.Generic;

namespace DownLoadManagerDAL
{
    /// <summary>
    /// Data Access for All Download Manager operations
    /// </summary>
    public interface IDataAccess
    {
        /// <summary>
        /// Gets the name of the container.
        /// </summary>
        /// <returns>List of Azure Container Name.</returns>
        List<Download> GetContainerNameByCustomerId(string customerId, bool isFirst = false);
		/// <summary>
		/// This returns the integer that the service sends back for the update.
		/// </summary>
		int UpdateDownloadStatus(Download downloadFile, string partnerId);
        List<DownloadSettings> GetLdmSettings();
        int DeleteFilesByCustomerId(string customerId);
        int UpdateDownloadQueueStatusForRemovedFiles(string customerId);
        int DeleteFilesByCustomerIdAndContainerId(string customerId, int containerId);
        /// <summary>
        /// This returns an empty string when the response has no stream. Failures surface as
        /// DownLoadManagerException.
        /// </summary>
        string GetAuthToken();
    }
}
