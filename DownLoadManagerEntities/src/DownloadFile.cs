namespace DownLoadManagerEntities
{
    /// <summary>
    /// Class to build a downloadable file for a specific customer
    /// </summary>
    public class DownloadFile
    {
        /// <summary>
        /// Defaults to 0 until assigned, so a zero id cannot be told apart from an unset one.
        /// </summary>
        private int _customerid;
        /// <summary>
        /// Id of the customer to whom the file belongs
        /// </summary>
        public int CustomerId
        {
            // No validation; zero and negative ids are accepted as set.
            get { return _customerid; }
            set { _customerid = value; }
        }

        /// <summary>
        /// Exact identity of the downloadable file
        /// </summary>
        public int DownloadContentItemId { get; set; }


        /// <summary>
        /// Name of the content folder
        /// </summary>
        public string ContentFolderName { get; set; }

        /// <summary>
        /// Identity that give a record to show in download manager
        /// </summary>
        public int DownloadFileId { get; set; }

        /// <summary>
        /// Local file name on the file system
        /// </summary>
        public string BaseFileName { get; set; }

        /// <summary>
        /// Full web path to the document content
        /// </summary>
        public string DownLoadUrl { get; set; }

        /// <summary>
        /// Status of the download operation
        /// </summary>
        public string Status { get; set; }
    }
}
