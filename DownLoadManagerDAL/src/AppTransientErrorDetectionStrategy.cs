/*
 * Tells a retry policy which exceptions are worth retrying: only WebException counts as transient,
 * so any other exception, SqlException included, is not retried.
 */
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;

namespace DownLoadManagerDAL
{
    using System.Data.SqlClient;

    /// <summary>
    /// App Configuration setting for Retry
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class AppTransientErrorDetectionStrategy : ITransientErrorDetectionStrategy
    {
        public bool IsTransient(Exception ex)
        {                 
            if (ex is WebException)
            {
                return true;
            }

            return false;
        }
    }
}
