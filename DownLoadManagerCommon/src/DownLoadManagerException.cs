using System;

namespace DownLoadManager.Diagnostics
{
    /// <summary>
    /// The error every layer throws after it has reported the original exception.
    /// </summary>
    [Serializable]
    public class DownLoadManagerException : Exception
    {
        public DownLoadManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
