/*
 * Generic base for the web service adapters: it builds an HTTP request from an SAWSRequest and
 * sends it with a new HttpClient per call. It blocks until the response arrives or a timeout
 * passes, then deserializes the JSON body into TResponse. The outcome comes back as an
 * SAWSResponse made by its static factories, which set IsFault, IsCancel, StatusCode and Exception
 * in matching combinations. Derived adapters call the protected static send methods; TRequest is
 * used only as the metadata object of the multipart upload. Argument checks throw, but failures
 * while sending and reading are caught and returned as fault responses.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net.Http.Headers;

namespace ZennoLix.Weblib
{
    /// <summary>
    /// SAWSResponse is nested in this generic class, so each closed adapter type, e.g.
    /// SAWebServiceAdapter&lt;DBNull, SAWebDeleteItemResponse&gt;, has its own SAWSResponse type.
    /// </summary>
    internal class SAWebServiceAdapter<TRequest, TResponse>
    {
        #region internal benc class

        /// <summary>
        /// Outcome of one call. A success has IsFault false and, if set, a status code IsSuccess
        /// accepts. An error has IsFault true and Exception set. A cancel has IsCancel true and
        /// IsFault false. ResponseData is default(TResponse) except on success or when an error
        /// factory is given a response.
        /// </summary>
        internal class SAWSResponse
        {

            #region internal prop.

            /// <summary>
            /// The breaked http web request pipline or network accessing.
            /// </summary>
            internal bool IsFault { get; set; }

            /// <summary>
            /// True only from CreateCancelResponse; the constructor leaves it at its default false.
            /// </summary>
            internal bool IsCancel { get; set; }

            /// <summary>
            /// Ststus code of http request.
            /// </summary>
            internal HttpStatusCode? StatusCode { get; set; }

            /// <summary>
            /// Respond data of http request.
            /// </summary>
            internal TResponse ResponseData { get; set; }

            /// <summary>
            /// Exception of http fault.
            /// </summary>
            internal Exception Exception { get; set; }

            /// <summary>
            /// The requested uri.
            /// </summary>
            internal Uri RequestUri { get; set; }
            /// <summary>
            /// Body text as received. Among the send methods, only the overload without a token
            /// passes it here.
            /// </summary>
            internal string ResponseRawData { get; set; }
            #endregion

            #region internal ctor.

            /// <summary>
            /// Starts as a non-fault, non-cancel response with every value empty; the factories
            /// below overwrite what each outcome needs.
            /// </summary>
            internal SAWSResponse()
            {
                this.IsFault = false;
                this.StatusCode = null;
                this.ResponseData = default(TResponse);
                this.Exception = null;
                this.RequestUri = null;
                this.ResponseRawData = null;
            }
            /// <summary>
            /// Leaves Exception null and IsFault false, so a caller that tests only IsFault treats
            /// a cancel as not failed; test IsCancel first.
            /// </summary>
            internal static SAWSResponse CreateCancelResponse(Uri requestUri)
            {
                return new SAWSResponse
                {
                    ResponseData = default(TResponse),
                    StatusCode = null,
                    IsFault = false,
                    IsCancel = true,
                    Exception = null,
                    RequestUri = requestUri
                };
            }
            /// <summary>
            /// Throws ArgumentException for a status code that IsSuccess rejects. RequestUri and
            /// raw data stay null in this overload.
            /// </summary>
            internal static SAWSResponse CreateSuccessResponse(HttpStatusCode statusCode, TResponse responseData)
            {
                if (statusCode.IsSuccess() == false)
                {
                    throw new ArgumentException("The status code of success response is invalid.");
                }
                return new SAWSResponse
                {
                    ResponseData = responseData,
                    StatusCode = statusCode,
                    IsFault = false,
                    IsCancel = false,
                    Exception = null,
                };
            }
            /// <summary>
            /// A null statusCode is allowed and skips the check. The send methods pass the real
            /// code, the final request URI and, in one overload, the raw body.
            /// </summary>
            internal static SAWSResponse CreateSuccessResponse(TResponse responseData, HttpStatusCode? statusCode = null,
                Uri requestUri = null, string responseRawData = null)
            {
                if (statusCode.HasValue && !statusCode.Value.IsSuccess())
                {
                    throw new ArgumentException("The status code of success response is invalid.");
                }
                return new SAWSResponse
                {
                    ResponseData = responseData,
                    StatusCode = statusCode,
                    IsFault = false,
                    IsCancel = false,
                    Exception = null,
                    RequestUri = requestUri,
                    ResponseRawData = responseRawData
                };
            }

            /// <summary>
            /// The message is wrapped in a plain Exception, so Exception is never null here. A
            /// status code that IsSuccess accepts throws ArgumentException.
            /// </summary>
            internal static SAWSResponse CreateErrorResponse(HttpStatusCode statusCode, string errorMessage)
            {
                if (statusCode.IsSuccess())
                {
                    throw new ArgumentException("The status code of error response is invalid.");
                }
                return new SAWSResponse
                {
                    ResponseData = default(TResponse),
                    StatusCode = statusCode,
                    IsFault = true,
                    IsCancel = false,
                    Exception = new Exception(errorMessage),
                };
            }

            /// <summary>
            /// Used for the timeout results: ("SendAsync Task Request Timeout", GatewayTimeout)
            /// gives IsFault true and StatusCode 504. With no code given, StatusCode stays null.
            /// </summary>
            internal static SAWSResponse CreateErrorResponse(string errorMessage, HttpStatusCode? statusCode = null)
            {
                if (statusCode.HasValue && statusCode.Value.IsSuccess())
                {
                    throw new ArgumentException("The status code of error response is invalid.");
                }
                return new SAWSResponse
                {
                    ResponseData = default(TResponse),
                    IsFault = true,
                    Exception = new Exception(errorMessage),
                    StatusCode = statusCode,
                };
            }

            /// <summary>
            /// No status check is made here. It takes any exception, including an
            /// AggregateException from a failed task, and can carry a response object along with
            /// the fault.
            /// </summary>
            internal static SAWSResponse CreateErrorResponse(Exception exception,
                HttpStatusCode? statusCode = null, TResponse response = default(TResponse))
            {
                return new SAWSResponse
                {
                    ResponseData = response,
                    IsFault = true,
                    Exception = exception,
                    StatusCode = statusCode
                };
            }
            #endregion

            /// <summary>
            /// Writes one line per field, each prefixed with the type name from GetFullName. A null
            /// StatusCode, data or exception prints N/A. Data text is cut by GetSubString with a
            /// limit of 200, and TrimEnd drops the last line break. IsCancel, RequestUri and raw
            /// data are not printed.
            /// </summary>
            public override string ToString()
            {
                var b = new StringBuilder();
                b.AppendLine(this.GetType().GetFullName() + ".IsFault: " + this.IsFault);
                b.AppendLine(this.GetType().GetFullName() + ".StatusCode: " + ((this.StatusCode != null) ? this.StatusCode.Value.ToString() : "N/A"));
                b.AppendLine(this.GetType().GetFullName() + ".ResponseData: " + ((this.ResponseData != null) ? SAWebHelper.GetSubString(this.ResponseData.ToString(), 200) : "N/A"));
                b.AppendLine(this.GetType().GetFullName() + ".Exception: " + ((this.Exception != null) ? "\r\n" + SAWebHelper.GetExceptionMessages(this.Exception) : "N/A"));
                return b.ToString().TrimEnd();
            }
        }

        #endregion

        #region protected methods

        /// <summary>
        /// Sends HTTP request and waits for the response.
        /// </summary>
        /// <param name="request">The user request.</param>
        /// <param name="requestData">Form fields sent as the request content.</param>
        /// <returns>The response of the request.</returns>
        protected static SAWSResponse SendRequestAsync(SAWSRequest request, List<KeyValuePair<string, string>> requestData = null)
        {
            // Runs in this order: check arguments, build the URI, build the message with Accept
            // headers and form content, then send on a new handler and client that are disposed
            // when the method returns. It blocks the calling thread and returns the finished
            // SAWSResponse, not a task.
            if (request == null)
            {
                throw new ArgumentNullException("requestData");
            }
            if (request.Method == null)
            {
                throw new ArgumentNullException("requestData.Method", "Please specify 'Method'.");
            }
            // A whitespace-only host counts as missing.
            if (string.IsNullOrWhiteSpace(request.Host))
            {
                throw new ArgumentNullException("requestData.Host", "Please specify 'Host'.");
            }
            Uri uri;
            {
                // The signage service is reached over plain http. Port and host go to
                // UriBuilder and RequestUri is used as the path.
                var ub = new UriBuilder("http", request.Host, request.Port, request.RequestUri);
                // UriBuilder supplies the leading '?', so QueryString is given without it:
                // "op=DELETE" ends up as "?op=DELETE".
                if (request.QueryString != null)
                {
                    ub.Query = request.QueryString;
                }
                uri = ub.Uri;
            }
            var httpRequest = new HttpRequestMessage(request.Method, uri);
            // Each media type is parsed on its own; a string the header parser rejects is skipped,
            // and the rest are still added.
            if (request.AcceptMediaType != null)
            {
                foreach (var mt in request.AcceptMediaType)
                {
                    try
                    {
                        httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mt));
                    }
                    // Ignore invalid inputs.
                    catch (Exception)
                    { }
                }
            }
            // Fields become an application/x-www-form-urlencoded body in list order; without them
            // the request has no content.
            if (requestData != null)
            {
                httpRequest.Content = new FormUrlEncodedContent(requestData);
            }
            { 
                // A handler and a client are created per call and disposed at the end, so cookies
                // and headers set here do not carry over to the next call.
                using (var httpHandler = new HttpClientHandler())
                {
                    using (var httpClient = new HttpClient(httpHandler))
                    {
                        // Cookies are added for the request URI and reach the request through the
                        // handler's container.
                        if (request.Cookie != null)
                        {
                            var cookies = new CookieContainer();
                            foreach (var i in request.Cookie)
                            {
                                cookies.Add(uri, new System.Net.Cookie(i.Key, i.Value));
                            }
                            httpHandler.CookieContainer = cookies;
                        }
                        // WaitTimeout wins when set; otherwise the default constant is read as
                        // seconds. The same value serves as HttpClient.Timeout and as the wait on
                        // the send task.
                        httpClient.Timeout = (request.WaitTimeout != null) ? request.WaitTimeout.Value : TimeSpan.FromSeconds(SAWebConstants.DefaultWebRequestTimeout);
                        try
                        {
                            // Expect100Continue is a process-wide ServicePointManager setting, so
                            // this turns off the 100-Continue handshake for later requests in the
                            // whole process, not just this one.
                            ServicePointManager.Expect100Continue = false;
                            // ResponseContentRead makes the send task finish only after the whole
                            // body is buffered.
                            var sendTask = httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead);
                            // Wait returns false when time runs out. If the task failed or was
                            // cancelled, Wait throws an AggregateException, which the catch blocks
                            // below turn into a result.
                            if (sendTask.Wait(httpClient.Timeout))
                            {
                                if (sendTask.IsCompleted && sendTask.IsFaulted == false)
                                {
                                    var response = sendTask.Result;
                                    // The body is already buffered, so this read turns it into a
                                    // string; the read gets its own wait.
                                    var readTask = response.Content.ReadAsStringAsync();
                                    if (readTask.Wait(SAWebConstants.DefaultWebRequestTimeout))
                                    {
                                        if (readTask.IsCompleted && readTask.IsFaulted == false)
                                        {
                                            var data = readTask.Result;
                                            // Only 2xx codes reach deserialization. The body goes
                                            // into ResponseData as TResponse and unchanged into
                                            // ResponseRawData.
                                            if (response.IsSuccessStatusCode)
                                            {
                                                var r = SAWebHelper.DeserializeFromJson<TResponse>(data);
                                                return SAWSResponse.CreateSuccessResponse(r, response.StatusCode, response.RequestMessage.RequestUri, data);
                                            }
                                            else
                                            {
                                                // A non-success reply becomes an error whose message
                                                // is the body text. With an empty body the message
                                                // is a summary such as "Server returned: 404
                                                // NotFound". ResponseData stays default.
                                                return SAWSResponse.CreateErrorResponse(new Exception(!string.IsNullOrEmpty(data) ? data :
                                                    "Server returned: " + ((int)response.StatusCode) + " " + response.StatusCode.ToString()),
                                                    response.StatusCode);
                                            }
                                        }
                                        // A failed read keeps the status code already received.
                                        return SAWSResponse.CreateErrorResponse(readTask.Exception, response.StatusCode);
                                    }
                                    return SAWSResponse.CreateErrorResponse("Read Web packet Task Timeout", response.StatusCode);
                                }
                                return SAWSResponse.CreateErrorResponse(sendTask.Exception);
                            }
                            // A send wait that runs out is reported as 504 GatewayTimeout.
                            return SAWSResponse.CreateErrorResponse("SendAsync Task Request Timeout", HttpStatusCode.GatewayTimeout);
                        }
                        catch (AggregateException e) when (e.InnerException is TaskCanceledException)
                        {
                            // HttpClient's own timeout (the same length) can end the send just before the wait does.
                            return SAWSResponse.CreateErrorResponse("SendAsync Task Request Timeout", HttpStatusCode.GatewayTimeout);
                        }
                        catch (Exception e)
                        {
                            // Any other failure becomes a fault response with no status code. This
                            // includes a deserialization error and an AggregateException that the
                            // filter above did not match.
                            return SAWSResponse.CreateErrorResponse(e);
                        }
                    }
                }
            }
        }
        
        /// <summary>
        /// Sends HTTP request and waits for the response.
        /// </summary>
        /// <param name="request">The user request.</param>
        /// <param name="requestData">Form fields sent as the request content.</param>
        /// <param name="cancelToken">To communicate with a cancellation requests.</param>
        /// <returns>The response of the request.</returns>
        protected static SAWSResponse SendRequestAsync(SAWSRequest request, List<KeyValuePair<string, string>> requestData,
            CancellationToken cancelToken)
        {
            // Same steps as the overload without a token, with three differences. The token goes
            // to SendAsync, a cancellation after a cancel request is not reported as a timeout,
            // and the raw body is not kept.
            if (request == null)
            {
                throw new ArgumentNullException("requestData");
            }
            if (request.Method == null)
            {
                throw new ArgumentNullException("requestData.Method", "Please specify 'Method'.");
            }
            if (string.IsNullOrWhiteSpace(request.Host))
            {
                throw new ArgumentNullException("requestData.Host", "Please specify 'Host'.");
            }
            Uri uri;
            {
                // Same http URI building as the overload above: RequestUri becomes the path and
                // QueryString the query.
                var ub = new UriBuilder("http", request.Host, request.Port, request.RequestUri);
                if (request.QueryString != null)
                {
                    ub.Query = request.QueryString;
                }
                uri = ub.Uri;
            }
            var httpRequest = new HttpRequestMessage(request.Method, uri);
            if (request.AcceptMediaType != null)
            {
                foreach (var mt in request.AcceptMediaType)
                {
                    try
                    {
                        httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mt));
                    }
                    // Ignore invalid inputs.
                    catch (Exception)
                    { }
                }
            }
            if (requestData != null)
            {
                httpRequest.Content = new FormUrlEncodedContent(requestData);
            }
            {
                using (var httpHandler = new HttpClientHandler())
                {
                    using (var httpClient = new HttpClient(httpHandler))
                    {
                        if (request.Cookie != null)
                        {
                            var cookies = new CookieContainer();
                            foreach (var i in request.Cookie)
                            {
                                cookies.Add(uri, new System.Net.Cookie(i.Key, i.Value));
                            }
                            httpHandler.CookieContainer = cookies;
                        }
                        httpClient.Timeout = (request.WaitTimeout != null) ? request.WaitTimeout.Value : TimeSpan.FromSeconds(SAWebConstants.DefaultWebRequestTimeout);
                        try
                        {
                            ServicePointManager.Expect100Continue = false;
                            // Cancelling the token ends the send task as cancelled, which makes
                            // Wait throw an AggregateException wrapping a TaskCanceledException.
                            var sendTask = httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead, cancelToken);
                            if (sendTask.Wait(httpClient.Timeout))
                            {
                                if (sendTask.IsCompleted && sendTask.IsFaulted == false)
                                {
                                    var response = sendTask.Result;
                                    var readTask = response.Content.ReadAsStringAsync();
                                    if (readTask.Wait(SAWebConstants.DefaultWebRequestTimeout))
                                    {
                                        if (readTask.IsCompleted && readTask.IsFaulted == false)
                                        {
                                            var data = readTask.Result;
                                            if (response.IsSuccessStatusCode)
                                            {
                                                var r = SAWebHelper.DeserializeFromJson<TResponse>(data);
                                                // ResponseRawData is passed as null, so only
                                                // ResponseData carries the body.
                                                return SAWSResponse.CreateSuccessResponse(r, response.StatusCode, response.RequestMessage.RequestUri, null);
                                            }
                                            else
                                            {
                                                return SAWSResponse.CreateErrorResponse(new Exception(!string.IsNullOrEmpty(data) ? data :
                                                    "Server returned: " + ((int)response.StatusCode) + " " + response.StatusCode.ToString()),
                                                    response.StatusCode);
                                            }
                                        }
                                        return SAWSResponse.CreateErrorResponse(readTask.Exception, response.StatusCode);
                                    }
                                    return SAWSResponse.CreateErrorResponse("Read Web packet Task Timeout", response.StatusCode);
                                }
                                return SAWSResponse.CreateErrorResponse(sendTask.Exception);
                            }
                            return SAWSResponse.CreateErrorResponse("SendAsync Task Request Timeout", HttpStatusCode.GatewayTimeout);
                        }
                        catch (AggregateException e) when (e.InnerException is TaskCanceledException && !cancelToken.IsCancellationRequested)
                        {
                            // HttpClient's own timeout (the same length) can end the send just before the wait does.
                            return SAWSResponse.CreateErrorResponse("SendAsync Task Request Timeout", HttpStatusCode.GatewayTimeout);
                        }
                        catch (Exception e)
                        {
                            // Once cancellation is requested the filter above fails, so a cancel
                            // lands here. It becomes a fault response holding the
                            // AggregateException, not a cancel response, and IsCancel stays false.
                            return SAWSResponse.CreateErrorResponse(e);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends Google API uploading HTTP request and waits for the response.
        /// </summary>
        /// <param name="request">The user request.</param>
        /// <param name="authToken">Authorization token.</param>
        /// <param name="requestMetaData">The metadata of the file to upload, sent as JSON.</param>
        /// <param name="requestData">The raw data of the file to upload.</param>
        /// <param name="cancelToken">To communicate with a cancellation requests.</param>
        /// <returns>The response of the request.</returns>
        protected static SAWSResponse GoogleAPIMultipartRequestAsync(SAWSRequest request, string authToken, TRequest requestMetaData,
            byte[] requestData, CancellationToken cancelToken)
        {
            // Builds the URI with the upload scheme instead of http and adds a bearer
            // Authorization header from authToken. The body is JSON metadata, optionally followed
            // by the raw file bytes in one multipart body. Errors map as in the other send
            // methods. The exception is a caught AggregateException after a cancel request, which
            // becomes a cancel response.
            if (request == null)
            {
                throw new ArgumentNullException("requestData");
            }
            if (request.Method == null)
            {
                throw new ArgumentNullException("requestData.Method", "Please specify 'Method'.");
            }
            if (string.IsNullOrWhiteSpace(request.Host))
            {
                throw new ArgumentNullException("requestData.Host", "Please specify 'Host'.");
            }
            Uri uri;
            {
                // Uploads use the upload host's scheme (https by default), unlike the signage calls.
                var ub = new UriBuilder(SAWebConstants.UploadScheme, request.Host, request.Port, request.RequestUri);
                if (request.QueryString != null)
                {
                    ub.Query = request.QueryString;
                }
                uri = ub.Uri;
            }
            var httpRequest = new HttpRequestMessage(request.Method, uri);
            // Null metadata means no request body at all, even when requestData holds file bytes.
            var metaData = requestMetaData != null ? SAWebHelper.SerializeAsJson(requestMetaData, true) : null;
            if (metaData != null)
            {
                if (requestData != null)
                {
                    var metaContent = new StringContent(metaData, Encoding.UTF8, "application/json");
                    // The content type is set again to plain application/json, which drops the
                    // charset parameter that StringContent added.
                    metaContent.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    var fileContent = new ByteArrayContent(requestData);
                    // MultipartContent defaults to multipart/mixed with a generated boundary. The
                    // JSON part comes first and the raw bytes second, in the order added.
                    var multiPartContent = new MultipartContent();
                    multiPartContent.Add(metaContent);
                    multiPartContent.Add(fileContent);
                    httpRequest.Content = multiPartContent;
                }
                else
                {
                    // Without file bytes the metadata alone is the body, also typed
                    // application/json without a charset.
                    var content = new StringContent(metaData, Encoding.UTF8, "application/json");
                    content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    httpRequest.Content = content;
                }
            }
            if (request.AcceptMediaType != null)
            {
                foreach (var mt in request.AcceptMediaType)
                {
                    try
                    {
                        httpRequest.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue(mt));
                    }
                    // Ignore invalid inputs.
                    catch (Exception)
                    { }
                }
            }
            {
                using (var httpHandler = new HttpClientHandler())
                {
                    using (var httpClient = new HttpClient(httpHandler))
                    {
                        if (request.Cookie != null)
                        {
                            var cookies = new CookieContainer();
                            foreach (var i in request.Cookie)
                            {
                                cookies.Add(uri, new System.Net.Cookie(i.Key, i.Value));
                            }
                            httpHandler.CookieContainer = cookies;
                        }
                        // The client is new, so its default headers hold no Authorization yet, and
                        // the bearer token is set for this call.
                        if (httpClient.DefaultRequestHeaders.Contains("Authorization") == false)
                        {
                            httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", authToken);
                        }
                        httpClient.Timeout = (request.WaitTimeout != null) ? request.WaitTimeout.Value : TimeSpan.FromSeconds(SAWebConstants.DefaultWebRequestTimeout);
                        try
                        {
                            ServicePointManager.Expect100Continue = false;
                            var sendTask = httpClient.SendAsync(httpRequest, HttpCompletionOption.ResponseContentRead, cancelToken);
                            if (sendTask.Wait(httpClient.Timeout))
                            {
                                if (sendTask.IsCompleted && sendTask.IsFaulted == false)
                                {
                                    var response = sendTask.Result;
                                    var readTask = response.Content.ReadAsStringAsync();
                                    if (readTask.Wait(SAWebConstants.DefaultWebRequestTimeout))
                                    {
                                        if (readTask.IsCompleted && readTask.IsFaulted == false)
                                        {
                                            var data = readTask.Result;
                                            if (response.IsSuccessStatusCode)
                                            {
                                                var r = SAWebHelper.DeserializeFromJson<TResponse>(data);
                                                // As in the token overload, the raw body is not
                                                // kept.
                                                return SAWSResponse.CreateSuccessResponse(r, response.StatusCode, response.RequestMessage.RequestUri, null);
                                            }
                                            else
                                            {
                                                return SAWSResponse.CreateErrorResponse(new Exception(!string.IsNullOrEmpty(data) ? data :
                                                    "Server returned: " + ((int)response.StatusCode) + " " + response.StatusCode.ToString()),
                                                    response.StatusCode);
                                            }
                                        }
                                        return SAWSResponse.CreateErrorResponse(readTask.Exception, response.StatusCode);
                                    }
                                    return SAWSResponse.CreateErrorResponse("Read Web packet Task Timeout", response.StatusCode);
                                }
                                return SAWSResponse.CreateErrorResponse(sendTask.Exception);
                            }
                            return SAWSResponse.CreateErrorResponse("SendAsync Task Request Timeout", HttpStatusCode.GatewayTimeout);
                        }
                        catch (AggregateException e)
                        {
                            // Any AggregateException after a cancel request becomes a cancel
                            // response carrying the request URI, whether or not the cancel caused
                            // it. Other aggregate failures, including a send cut off by
                            // HttpClient's own timeout, become plain faults.
                            if (cancelToken.IsCancellationRequested)
                            {
                                return SAWSResponse.CreateCancelResponse(httpRequest.RequestUri);
                            }
                            return SAWSResponse.CreateErrorResponse(e);
                        }
                        catch (Exception e)
                        {
                            return SAWSResponse.CreateErrorResponse(e);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
