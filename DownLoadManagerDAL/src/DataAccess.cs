/*
 * Wraps the download manager web API. Each public method fills the ApiUrl format with a relative
 * path and query string, sends it through GetApiResponse, and turns the response body into
 * entities or a number. JSON bodies first pass through GetValidData, which turns most ASCII
 * control characters into '%'; number bodies go straight to Convert.ToInt32. Only GetAuthToken
 * retries, through AuthTokenRetry, which keeps its attempt count in an instance field. Each
 * failure gets the method name in its Data, is reported through the IDiagnostic given to the
 * constructor, and is rethrown as DownLoadManagerException with the original as inner exception.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

namespace DownLoadManagerDAL
{
    using DownLoadManager.Common.Constants;
    using DownLoadManager.Diagnostics;
    using DownLoadManagerEntities;

    /// <summary>
    /// The class DataAccess
    /// </summary>
    /// <seealso cref="DownLoadManagerDAL.IDataAccess" />
    public class DataAccess : IDataAccess
    {
        /// <summary>
        /// The API URL format, from the ApiUrl setting when there is one
        /// </summary>
        private static readonly string ApiUrl = ConfigurationManager.AppSettings["ApiUrl"] ?? "https://api-downloadmanager.example/api/{0}";

        /// <summary>
        /// The diagnostic instance
        /// </summary>
        private IDiagnostic DiagnosticInstance;

        /// <summary>
        /// The token retry count
        /// </summary>
        private int _tokenRetryCount = 0;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataAccess"/> class.
        /// </summary>
        /// <param name="diagnostics">The diagnostics.</param>
        public DataAccess(IDiagnostic diagnostics)
        {
            // Every catch block in this class reports through this instance, so it is used
            // whenever a call fails.
            this.DiagnosticInstance = diagnostics;
        }

        /// <summary>
        /// Gets the name of the container.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="isFirst">if set to <c>true</c> [is first].</param>
        /// <returns>List of azure container names.</returns>
        public List<Download> GetContainerNameByCustomerId(string customerId, bool isFirst = false)
        {
            // Stored under Diagnostic.Methodkey on a failing exception and placed in the wrapper
            // message.
            string methodName = "GetContainerNameByCustomerID";

            try
            {
                // The values are appended as they are; for customerId "c1" and isFirst false the
                // path becomes values/GetContainerById?customerId=c1&isFirst=False, because a bool
                // formats as True or False.
                var apiUrl = string.Format(ApiUrl, "values/GetContainerById?customerId=" + customerId + "&isFirst=" + isFirst);
                // This is a single attempt: an error status makes GetResponse throw WebException,
                // which lands in the first catch below.
                var result = this.GetApiResponse(apiUrl, "Get");

                // A null response becomes a plain exception, which the general catch below reports
                // and wraps.
                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        // Disposing the reader also closes the response stream.
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            // The filtered body must be a JSON array of Download objects; any
                            // other shape makes Newtonsoft throw, and the general catch wraps
                            // that.
                            return JsonConvert.DeserializeObject<List<Download>>(this.GetValidData(apiResponse));
                        }
                    }

                    // A response without a stream gives an empty list rather than an error.
                    return new List<Download>();
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                // WebException, from a failed connection or an error status, goes to
                // HandleExceptionDataAccess; C# requires this catch to come before catch
                // (Exception).
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                // Any other failure, such as a JSON parse error or the null-response exception,
                // goes to HandleException and is rethrown wrapped in the same way.
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Gets the authentication token.
        /// </summary>
        /// <returns>Authentication Token.</returns>
        public string GetAuthToken()
        {
            string methodName = "GetAuthToken";

            try
            {
                // CustomerId and Puid come from GenericConstants, not from parameters, so the
                // token is requested for the customer set there.
                var apiUrl = string.Format(ApiUrl, "values/GetAuthToken?customerId=" + GenericConstants.CustomerId + "&puID=" + GenericConstants.Puid);
                // Unlike the other calls, this request goes through AuthTokenRetry. A failing
                // request is tried up to MaxAuthtokenRetryCount times, and at least once, before
                // its last exception reaches the catches below.
                var result = this.AuthTokenRetry(apiUrl);

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            // The body is a JSON string literal, so a quoted "abc" yields abc;
                            // GetValidData keeps the quotes because '"' is in its pass-through
                            // list.
                            return JsonConvert.DeserializeObject<string>(this.GetValidData(apiResponse));
                        }
                    }

                    // A response without a stream gives an empty token rather than an error.
                    return string.Empty;
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
                }
            catch (WebException webException)
            {
                // When the retries run out, AuthTokenRetry rethrows the last exception, so a
                // WebException from the final attempt ends here.
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                // Only this wrapper adds the inner exception's message to its own text.
                throw new DownLoadManagerException($"Method:{methodName}: Error occured while accessing DB {exception.Message}", exception);
            }
        }

        /// <summary>
        /// Updates the status of the download file.
        /// </summary>
        /// <param name="downloadFile">The download file.</param>
        /// <param name="partnerId">The partner identifier.</param>
        /// <returns>Result.</returns>
        public int UpdateDownloadStatus(
            Download downloadFile,
            string partnerId)
        {
            string methodName = "UpdateDownloadStatus";

            try
            {
                // The status, file id and partner id are joined into the query. A null
                // downloadFile throws NullReferenceException here, and the general catch wraps it.
                var apiUrl = string.Format(ApiUrl, "values/UpdateDownloadStatus?downloadStatus=" + downloadFile.DownloadFileStatus + "&downloadFileId=" + downloadFile.DownloadFileId + "&partnerId=" + partnerId);
                // The exact string "PUT" makes GetApiResponse send a zero Content-Length.
                var result = this.GetApiResponse(apiUrl, "PUT");

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            // Number responses skip GetValidData and must be a bare integer. "3"
                            // gives 3, while an empty body or a JSON-quoted number throws
                            // FormatException, which is caught and wrapped below.
                            return Convert.ToInt32(apiResponse);
                        }
                    }

                    // A missing stream returns 0, which cannot be told apart from a server reply
                    // of 0.
                    return 0;
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Gets the LDM settings.
        /// </summary>
        /// <returns>List of settings.</returns>
        public List<DownloadSettings> GetLdmSettings()
        {
            string methodName = "GetLdmSettings";

            try
            {
                var apiUrl = string.Format(ApiUrl, "values/GetLdmSettings");
                var result = this.GetApiResponse(apiUrl, "GET");

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            // The same character filtering as the other JSON reads runs first,
                            // then the body is parsed as a list of DownloadSettings.
                            return JsonConvert.DeserializeObject<List<DownloadSettings>>(this.GetValidData(apiResponse));
                        }
                    }

                    // A response without a stream gives an empty settings list.
                    return new List<DownloadSettings>();
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Deletes the files by customer identifier.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Result.</returns>
        public int DeleteFilesByCustomerId(string customerId)
        {
            string methodName = "DeleteFilesByCustomerID";

            try
            {
                var apiUrl = string.Format(ApiUrl, "values/DeleteFilesByCustomerID?customerID=" + customerId);
                // DELETE gets no body and no Content-Length header from GetApiResponse, since only
                // PUT is given one.
                var result = this.GetApiResponse(apiUrl, "DELETE");

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            return Convert.ToInt32(apiResponse);
                        }
                    }

                    return 0;
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Updates the download status for removed files.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <returns>Result.</returns>
        public int UpdateDownloadQueueStatusForRemovedFiles(string customerId)
        {
            string methodName = "UpdateDownloadQueueStatusForRemovedFiles";

            try
            {
                var apiUrl = string.Format(ApiUrl, "values/UpdateDownloadQueueStatusForRemovedFiles?customerID=" + customerId);
                // The PUT handling matches UpdateDownloadStatus: zero Content-Length and an
                // integer result.
                var result = this.GetApiResponse(apiUrl, "PUT");

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            return Convert.ToInt32(apiResponse);
                        }
                    }

                    return 0;
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Deletes the files by customer identifier and container identifier.
        /// </summary>
        /// <param name="customerId">The customer identifier.</param>
        /// <param name="containerId">The container identifier.</param>
        /// <returns>Result.</returns>
        public int DeleteFilesByCustomerIdAndContainerId(string customerId, int containerId)
        {
            string methodName = "DeleteFilesByCustomerIDAndContainerID";
            try
            {
                // The container id is a path segment and the customer id is a query value;
                // containerId 7 with customerId "c1" gives
                // values/DeleteFilesByCustomerIDAndContainerID/7?customerID=c1.
                var apiUrl = string.Format(ApiUrl, "values/DeleteFilesByCustomerIDAndContainerID/" + containerId + "?customerID=" + customerId);
                // The method string is sent as "Delete"; GetApiResponse treats only "PUT"
                // specially.
                var result = this.GetApiResponse(apiUrl, "Delete");

                if (result != null)
                {
                    var stream = result.GetResponseStream();
                    if (stream != null)
                    {
                        using (var reader = new StreamReader(stream))
                        {
                            string apiResponse = reader.ReadToEnd();
                            return Convert.ToInt32(apiResponse);
                        }
                    }

                    return 0;
                }
                else
                {
                    throw new Exception("Reponse is null.");
                }
            }
            catch (WebException webException)
            {
                webException.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleExceptionDataAccess(webException, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), webException);
            }
            catch (Exception exception)
            {
                exception.Data[Diagnostic.Methodkey] = methodName;
                this.DiagnosticInstance.HandleException(exception, methodName, "Learning Download Manager");
                throw new DownLoadManagerException(string.Format("Method:{0}: Error occured while accessing DB", methodName), exception);
            }
        }

        /// <summary>
        /// Requests the specified URL, retrying on failure.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>Http response.</returns>
        private HttpWebResponse AuthTokenRetry(string url)
        {
            HttpWebResponse result = null;
            try
            {
                // The first attempt and every retry use the same URL and the method "Get".
                result = this.GetApiResponse(url, "Get");
            }
            catch (Exception ex)
            {
                // Each failure raises the counter and, while it stays below
                // MaxAuthtokenRetryCount, recurses at once with no delay. An inner call's finally
                // runs only after the outer catch has made its check, so the count climbs 1, 2, 3
                // across the recursion. With a setting of 3, attempts one and two fail and retry,
                // and the third fails with count 3 and is rethrown, so there are three attempts.
                _tokenRetryCount++;
                // The setting is read on each failure. If it is absent, Convert.ToInt32(null)
                // gives 0, so the first failure is rethrown; a non-numeric value throws
                // FormatException in place of the request error.
                int maxRetryCount = Convert.ToInt32(ConfigurationManager.AppSettings.Get("MaxAuthtokenRetryCount"));
                if (_tokenRetryCount < maxRetryCount)
                {
                    result = this.AuthTokenRetry(url);
                }
                else
                    throw ex;
            }
            finally
            {
                // This runs at every recursion level as the stack unwinds, so the counter is back
                // at 0 for the next GetAuthToken call, whether that call succeeded or failed.
                _tokenRetryCount = 0;
            }
            // This line is reached only after an attempt at some recursion level succeeds; that
            // attempt's response is passed back up the chain.
            return result;
        }

        /// <summary>
        /// Gets the API response.
        /// </summary>
        /// <param name="apiUrl">The API URL.</param>
        /// <param name="requestMethodName">Request methodname</param>
        /// <returns>Http response message.</returns>
        private HttpWebResponse GetApiResponse(string apiUrl, string requestMethodName)
        {
            // The XCV header joins a fixed prefix and the business process name; a name of "Sync"
            // gives LearningDownloadManager-Sync.
            var xcv = "LearningDownloadManager-" + GenericConstants.BusinessProcessName;
            // ServicePointManager is process-wide, so this enables TLS 1.0, 1.1 and 1.2 for all
            // later connections in the process, not only this request.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls
                  | SecurityProtocolType.Tls11
                  | SecurityProtocolType.Tls12;
            ServicePointManager.ServerCertificateValidationCallback += delegate (object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
            {
                //Accept only server certificates that pass validation.
                return sslPolicyErrors == SslPolicyErrors.None;
            };

            // WebRequest.Create picks its handler from the URL scheme. The cast holds for http and
            // https, and any other scheme throws InvalidCastException into the caller's general
            // catch.
            var webRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
            // Every request carries identity and correlation headers read from GenericConstants at
            // the time of the request.
            webRequest.Headers.Add("CustomerId", GenericConstants.CustomerId);
            webRequest.Headers.Add("Token", GenericConstants.Token);
            webRequest.Headers.Add("CorrelationId", GenericConstants.Guid);
            webRequest.Headers.Add("BusinessProcessName", GenericConstants.BusinessProcessName);
            webRequest.Headers.Add("SenderID", "LearningDownloadManager");
            webRequest.Headers.Add("ReceiverID", "DownloadManagerAPI");
            webRequest.Headers.Add("XCV", xcv);
            // The method string is used exactly as the caller passed it, such as "Get" or
            // "Delete".
            webRequest.Method = requestMethodName;

            // This matches only the exact string "PUT", so callers pass it in upper case. The zero
            // length puts a Content-Length: 0 header on a PUT that has no body.
            if (requestMethodName == "PUT")
            {
                webRequest.ContentLength = 0;
            }

            // GetResponse throws WebException on a connection failure and on error statuses such
            // as 404 or 500; the caller reads the stream and closes it through its reader.
            return (HttpWebResponse)webRequest.GetResponse();
        }

        /// <summary>
        /// Gets the valid data.
        /// </summary>
        /// <param name="inputString">The input string.</param>
        /// <returns>string validdata.</returns>
        private string GetValidData(string inputString)
        {
            if (inputString == null)
            {
                return null;
            }
            string validData = "";
            // Each character passes through CleanChar, which returns exactly one character, so the
            // result has the same length as the input.
            for (int i = 0; i < inputString.Length; i++)
            {
                validData += CleanChar(inputString[i]).ToString();
            }
            return validData;
        }

        /// <summary>
        /// Cleans the character.
        /// </summary>
        /// <param name="aChar">A character.</param>
        /// <returns>Valid chars.</returns>
        private char CleanChar(char aChar)
        {
            // The loops keep any character whose code falls in 48–57, 65–90, 97–122 or 123–255:
            // the digits, the letters, and everything from '{' through the Latin-1 range, DEL and
            // the C1 controls included.
            for (int i = 48; i < 58; ++i)
                if (aChar == i) return (char)i;

            for (int i = 65; i < 91; ++i)
                if (aChar == i) return (char)i;

            for (int i = 97; i < 123; ++i)
                if (aChar == i) return (char)i;
            for (int i = 123; i < 256; ++i)
                if (aChar == i) return (char)i;

            // Tab, LF and CR, which may stand between JSON tokens, and anything above 255, such
            // as a course name in another script, are kept as well.
            if (aChar == '\t' || aChar == '\n' || aChar == '\r' || aChar > 255)
                return aChar;

            // The listed punctuation passes through unchanged. Any other character, such as the
            // other control characters, becomes '%'. For example, "a\0b" becomes "a%b".
            switch (aChar)
            {
                // Together with the loops, these cases cover every printable ASCII character, so
                // the only characters turned into '%' are the 29 codes from 0 to 31 other than
                // tab, LF and CR.
                case '/': return '/';
                case '.': return '.';
                case '-': return '-';
                case '_': return '_';
                case ' ': return ' ';
                case '%': return '%';
                case '!': return '!';
                case '@': return '@';
                case '#': return '#';
                case '$': return '$';
                case '\\': return '\\';
                case '^': return '^';
                case '&': return '&';
                case '*': return '*';
                case '(': return '(';
                case ')': return ')';
                case '+': return '+';
                case '=': return '=';
                case '|': return '|';
                case '{': return '{';
                case '}': return '}';
                case '[': return '[';
                case ']': return ']';
                case ':': return ':';
                case ';': return ';';
                case '<': return '<';
                case '>': return '>';
                case ',': return ',';
                case '`': return '`';
                case '~': return '~';
                case '?': return '?';
                case '"': return '"';
                case '\'': return '\'';
                default: return '%';
            }
        }
    }
}
