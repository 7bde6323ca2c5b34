using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using AppInsightsTelemetry;

namespace DownLoadManager.Diagnostics
{
    /// <summary>
    /// Reports handled exceptions to Application Insights.
    /// </summary>
    public interface IDiagnostic
    {
        void HandleException(Exception exception, string methodName, string appName);

        void HandleExceptionDataAccess(Exception exception, string methodName, string appName);
    }

    /// <summary>
    /// Sends each handled exception through Telemetry, with the entries of its Data as properties.
    /// </summary>
    public class Diagnostic : IDiagnostic
    {
        /// <summary>
        /// The key under which callers store the failing method's name in Exception.Data.
        /// </summary>
        public const string Methodkey = "MethodName";

        public void HandleException(Exception exception, string methodName, string appName)
        {
            Telemetry.TraceException(exception, methodName, appName, GetProperties(exception), true);
        }

        /// <summary>
        /// As HandleException, and a failed API call also reports its HTTP status and address.
        /// </summary>
        public void HandleExceptionDataAccess(Exception exception, string methodName, string appName)
        {
            var properties = GetProperties(exception);
            var response = (exception as WebException)?.Response as HttpWebResponse;
            if (response != null)
            {
                properties["StatusCode"] = ((int)response.StatusCode).ToString();
                properties["ResponseUri"] = response.ResponseUri.ToString();
            }

            Telemetry.TraceException(exception, methodName, appName, properties, true);
        }

        private static Dictionary<string, string> GetProperties(Exception exception)
        {
            var properties = new Dictionary<string, string>();
            foreach (DictionaryEntry entry in exception.Data)
            {
                properties[Convert.ToString(entry.Key)] = Convert.ToString(entry.Value);
            }

            return properties;
        }
    }
}
