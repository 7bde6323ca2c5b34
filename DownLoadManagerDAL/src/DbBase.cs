using System;
using System.Data.SqlClient;
using Microsoft.Practices.EnterpriseLibrary.TransientFaultHandling;
using Microsoft.Practices.EnterpriseLibrary.Data;
using DownLoadManager.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Data.Common;

namespace DownLoadManagerDAL
{
    /// <summary>
    /// Base DL class
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class DbBase
    {
        /// <summary>
        /// The log on user identifier
        /// </summary>
        private int logOnUserId;

        /// <summary>
        /// The download manager database
        /// </summary>
        private Database _downLoadManagerDb;

        /// <summary>
        /// The courseware database
        /// </summary>
        private Database _coursewareDb;

        /// <summary>
        /// The diagnostic instance
        /// </summary>
        private IDiagnostic DiagnosticInstance;

        /// <summary>
        /// The util
        /// </summary>
        private Utility util;

        /// <summary>
        /// Initializes a new instance of the <see cref="DbBase"/> class.
        /// </summary>
        public DbBase()
            : this(0, null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DbBase"/> class.
        /// </summary>
        /// <param name="logOnUserId">The log on user identifier.</param>
        /// <param name="diagnostic">The diagnostic.</param>
        public DbBase(int logOnUserId, IDiagnostic diagnostic)
        {
            // The diagnostic is stored before anything can fail, because the catch blocks below
            // use it. The parameterless constructor passes null, and then nothing is reported.
            this.DiagnosticInstance = diagnostic;
            string methodName = "DBBase";
            try
            {
                util = new Utility(this.DiagnosticInstance);
                this.logOnUserId = logOnUserId;

                // RETRY_COUNT is read through Utility. A missing value converts to 0, which means
                // no retries.
                var retryCount = Convert.ToInt32(util.GetEnvKeyValue("RETRY_COUNT"));
                this.VerifyCon(retryCount);
            }
			catch (DownLoadManagerException)
			{
				throw;
			}
            catch (SqlException sqlEx)
            {
                sqlEx.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance?.HandleException(sqlEx, methodName, "Learning Download Manager");
                throw new DownLoadManagerException($"Method:{methodName}: Error occured while accessing DB ", sqlEx);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance?.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Verifies the con.
        /// </summary>
        /// <param name="count">The count.</param>
        private void VerifyCon(int count)
        {
            // This retries DbConnect up to count times after the first try, waiting 2 seconds and
            // then 2 seconds more each time. For example, with count 3 the waits are 2s, 4s and
            // 6s. Only WebException is retried.
            var retryIncremental = new RetryPolicy<AppTransientErrorDetectionStrategy>(count, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(2));
            retryIncremental.ExecuteAction(DbConnect);
        }

        /// <summary>
        /// Database Connect
        /// </summary>
        private void DbConnect()
        {
            string methodName = "DBConnect";
            try
            {
                // Building a GenericDatabase does not open a connection, so failures here come
                // from provider lookup or connection string retrieval.
                DbProviderFactory factory = DbProviderFactories.GetFactory("System.Data.SqlClient");
                string strCon = util.GetConnectionString("strCon");

                _downLoadManagerDb = new GenericDatabase(strCon, factory); 

                // The courseware database is read from the same "strCon" key, so both Database
                // instances point at the same connection string.
                string strCoursewareCon = util.GetConnectionString("strCon");

                _coursewareDb = new GenericDatabase(strCoursewareCon, factory);
            }
			catch (DownLoadManagerException)
			{
				throw;
			}
            catch (SqlException sqlEx)
            {
                sqlEx.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance?.HandleException(sqlEx, methodName, "Learning Download Manager");
                throw new DownLoadManagerException($"Method:{methodName}: Error occured while accessing DB ", sqlEx);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance?.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Gets the authentication authentication user identifier.
        /// </summary>
        /// <value>
        /// The identifier of the log on user.
        /// </value>
        public int LogOnUserId
        {
            get
            {
                return this.logOnUserId;
            }
        }

        /// <summary>
        /// Gets the asset download database.
        /// </summary>
        /// <value>
        /// The asset download database.
        /// </value>
        public Database DownLoadManagerDB
        {
            get
            {
                return this._downLoadManagerDb;
            }
        }

        /// <summary>
        /// Gets the courseware database.
        /// </summary>
        /// <value>
        /// The courseware database.
        /// </value>
        public Database CoursewareDB
        {
            get
            {
                return this._coursewareDb;
            }
        }
    }
}
