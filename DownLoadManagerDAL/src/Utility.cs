using System;
using System.Configuration;
using DownLoadManager.Diagnostics;

namespace DownLoadManagerDAL
{
    /// <summary>
    /// Reads the data layer's settings from the application configuration.
    /// </summary>
    public class Utility
    {
        private IDiagnostic DiagnosticInstance;

        public Utility(IDiagnostic diagnostic)
        {
            this.DiagnosticInstance = diagnostic;
        }

        /// <summary>
        /// An environment variable of the same name wins over the appSettings value; null when
        /// neither is set.
        /// </summary>
        public string GetEnvKeyValue(string key)
        {
            return Environment.GetEnvironmentVariable(key) ?? ConfigurationManager.AppSettings[key];
        }

        /// <summary>
        /// Gets a connection string by name; a missing entry throws DownLoadManagerException.
        /// </summary>
        public string GetConnectionString(string name)
        {
            string methodName = "GetConnectionString";
            var setting = ConfigurationManager.ConnectionStrings[name];
            if (setting == null)
            {
                var exception = new ConfigurationErrorsException("Connection string " + name + " is not configured.");
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance?.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while reading the connection string", methodName), exception);
            }

            return setting.ConnectionString;
        }
    }
}
