/*
 * Sends JSON requests to a web API, copies the reply onto a typed result object by reflection, and
 * downloads files over HTTP. A caller sets Method and the properties of In. A subclass supplies
 * the address through GetApiUrl and may add headers. Execute builds the request, serializes In
 * through OnPrepareJsonInput for POST, parses the body into Result, and fills Out through
 * PopulateResult. ResultCode holds either an HTTP status or one of the local codes 10001 to 10005
 * or 10061. The Retried field is shared by nested Execute calls so that OnCallCompleted runs only
 * in the outermost one.
 */
using System;
using System.IO;
using System.Json;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;

namespace DortaZa
{
    /// <summary>
    /// TI and TO are built with Activator.CreateInstance, so both need a public parameterless
    /// constructor or the constructor throws.
    /// </summary>
    public class WebApiBase<TI, TO>
    {
        private readonly string SessionAuthHeaderNameVal;
        private readonly string ApiNameVal;
        private readonly string ApiUrlVal;

        protected string ApiName { get { return ApiNameVal; } }

        protected string ApiUrl { get { return ApiUrlVal; } }

        /// <summary>
        /// Set while a nested retry of Execute runs; it suppresses OnCallCompleted in that inner
        /// call and blocks a second 401 retry.
        /// </summary>
        private bool Retried;

        public WebApiBase(string apiName, string apiUrl, string sessionAuthHeaderName)
        {
            ApiNameVal = apiName;
            ApiUrlVal = apiUrl;
            SessionAuthHeaderNameVal = sessionAuthHeaderName;
            // Input and Output are created once per instance, so each Execute call reuses them and
            // overwrites their fields.
            Input = Activator.CreateInstance<TI>();
            Output = Activator.CreateInstance<TO>();
        }

        public JsonValue Result { get; set; }
        public int ResultCode { get; set; }

        public WebApiRequestMethod Method { get; set; }

        protected object Input { get; set; }

        protected object Output { get; set; }

        public TI In
        {
            get { return (TI)Input; }
        }

        public TO Out
        {
            get { return (TO)Output; }
        }
        /// <summary>
        /// Adds every public property of Input whose type is string, bool, int, float, double or
        /// long under its lowercased name, for example UserId = 7 becomes "userid": 7, and skips
        /// every other type. Two properties that differ only in case map to the same key. When
        /// Input is null or has no properties, one fixed entry is added instead.
        /// </summary>
        public virtual void OnPrepareJsonInput(JsonObject jo)
        {
            if (Input != null)
            {
                PropertyInfo[] members = Input.GetType().GetProperties();
                if (members.Length > 0)
                {
                    foreach (PropertyInfo pi in members)
                    {
                        if (pi.PropertyType == typeof(string))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateStringValue((string)pi.GetValue(Input)));
                        }
                        else if (pi.PropertyType == typeof(bool))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateBooleanValue((bool)pi.GetValue(Input)));
                        }
                        else if (pi.PropertyType == typeof(int))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateNumberValue((int)pi.GetValue(Input)));
                        }
                        else if (pi.PropertyType == typeof(float))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateNumberValue((float)pi.GetValue(Input)));
                        }
                        else if (pi.PropertyType == typeof(double))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateNumberValue((double)pi.GetValue(Input)));
                        }
                        else if (pi.PropertyType == typeof(long))
                        {
                            jo.Add(pi.Name.ToLower(), JsonValue.CreateNumberValue((long)pi.GetValue(Input)));
                        }
                    }
                }
                else
                {
                    jo.Add(StringDecryptor.Decrypt("<enc:InJson>"), JsonValue.CreateStringValue(StringDecryptor.Decrypt("<enc:empty>")));
                }
            }
            else
            {
                jo.Add(StringDecryptor.Decrypt("<enc:InJson>"), JsonValue.CreateStringValue(StringDecryptor.Decrypt("<enc:empty>")));
            }
        }

        /// <summary>
        /// For each supported property of Output, looks up its lowercased name in Result. Strings
        /// are always assigned; other types are set only when the conversion yields a value, so an
        /// absent or mismatched entry keeps the earlier value. Execute catches anything thrown here
        /// and reports it as 10004.
        /// </summary>
        private void PopulateResult()
        {
            if (Result != null)
            {
                if (Output != null)
                {
                    PropertyInfo[] members = Output.GetType().GetProperties();
                    if (members.Length > 0)
                    {
                        foreach (PropertyInfo pi in members)
                        {
                            if (pi.PropertyType == typeof(string))
                            {
                                pi.SetValue(Output, Result.Get(pi.Name.ToLower()).AsString());
                            }
                            else if (pi.PropertyType == typeof(bool))
                            {
                                bool? temp = Result.Get(pi.Name.ToLower()).AsBool();
                                if (temp.HasValue)
                                {
                                    pi.SetValue(Output, temp.Value);
                                }
                            }
                            else if (pi.PropertyType == typeof(int))
                            {
                                int? temp = Result.Get(pi.Name.ToLower()).AsInteger();
                                if (temp.HasValue)
                                {
                                    pi.SetValue(Output, temp.Value);
                                }
                            }
                            else if (pi.PropertyType == typeof(float))
                            {
                                // Narrowing a double to float rounds it, and a double beyond float
                                // range becomes infinity.
                                float? temp = Result.Get(pi.Name.ToLower()).AsNumber() != null ? (float)Result.Get(pi.Name.ToLower()).AsNumber() : (float?)null;
                                if (temp.HasValue)
                                {
                                    pi.SetValue(Output, temp.Value);
                                }
                            }
                            else if (pi.PropertyType == typeof(double))
                            {
                                double? temp = Result.Get(pi.Name.ToLower()).AsNumber();
                                if (temp.HasValue)
                                {
                                    pi.SetValue(Output, temp.Value);
                                }
                            }
                            else if (pi.PropertyType == typeof(long))
                            {
                                // The cast truncates toward zero, so 3.9 is stored as 3.
                                long? temp = Result.Get(pi.Name.ToLower()).AsNumber() != null ? (long)Result.Get(pi.Name.ToLower()).AsNumber() : (long?)null;
                                if (temp.HasValue)
                                {
                                    pi.SetValue(Output, temp.Value);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The default empty string makes new Uri throw a UriFormatException, which Execute reports
        /// as 10001, so subclasses must override this.
        /// </summary>
        public virtual string GetApiUrl()
        {
            return string.Empty;
        }

        /// <summary>
        /// Called after the headers are cleared and ContentType is set, but before the two fixed
        /// headers are added.
        /// </summary>
        public virtual void OnPreparingRequestHeader(WebHeaderCollection headers)
        {
        }

        /// <summary>
        /// With the default false, a 401 ends the call with ResultCode 401 and no repeat.
        /// </summary>
        public virtual bool ShouldRetryOnAuthFailure()
        {
            return false;
        }

        /// <summary>
        /// Runs once at the end of the outermost Execute, after ResultCode has its final value.
        /// </summary>
        public virtual void OnCallCompleted()
        {
        }

        /// <summary>
        /// Runs the synchronous Execute on a thread-pool thread, then returns the ResultCode
        /// property, which holds the same value Execute returned.
        /// </summary>
        public async Task<int> ExecuteAsync(HttpWebRequest wr = null,
                                            bool resetConnectionOnError = true,
                                            int reqTimeoutInSec = 45)
        {
            await Task.Run(() => Execute(wr, resetConnectionOnError, reqTimeoutInSec));

            return ResultCode;
        }

        /// <summary>
        /// Returns the response status on success, 10061 for a refused socket connection, 10002 for
        /// a failure without a usable status, 10003 for a cancel, 10004 when mapping the reply
        /// fails, or 10001 for any other exception.
        /// </summary>
        public int Execute(HttpWebRequest wr = null,
                           bool resetConnectionOnError = true,
                           int reqTimeoutInSec = 45)
        {
            string sConnectionGroupName = string.Empty;
            Uri oUri = null;
            try
            {
                oUri = new Uri(GetApiUrl());
                // Pooled connections are grouped by host, so the error path can close just this
                // host's group with CloseConnectionGroup.
                sConnectionGroupName = oUri.Host;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(oUri);
                if (wr != null)
                {
                    wr = request;
                }
                request.ConnectionGroupName = sConnectionGroupName;
                request.Method = Method == WebApiRequestMethod.Post ? StringDecryptor.Decrypt("<enc:POST>") : StringDecryptor.Decrypt("<enc:GET>");
                // Clearing first means only ContentType, the hook's headers and the two fixed
                // headers are sent.
                request.Headers.Clear();
                request.ContentType = StringDecryptor.Decrypt("<enc:application/json>");
                OnPreparingRequestHeader(request.Headers);
                request.Headers.Add(StringDecryptor.Decrypt("<enc:SessionAuthHeaderName>"), StringDecryptor.Decrypt("<enc:empty>"));
                request.Headers.Add(StringDecryptor.Decrypt("<enc:SessionAuthHeaderNameHashed>"), StringDecryptor.Decrypt("<enc:empty>"));
                request.KeepAlive = true;
                request.Proxy = null;

                request.ServicePoint.Expect100Continue = false;
                request.ServicePoint.UseNagleAlgorithm = false;
                // These ServicePoint settings apply to the service point for this host and scheme,
                // which other requests to it share.
                request.ServicePoint.ConnectionLimit = 5;
                request.ReadWriteTimeout = 60000;
                // Timeout is in milliseconds: the default 45 seconds gives 45000, while
                // ReadWriteTimeout stays at 60 seconds.
                request.Timeout = reqTimeoutInSec * 1000;

                // A GET sends no body, so Input is not used for it.
                if (Method == WebApiRequestMethod.Post)
                {
                    JsonObject jo = new JsonObject();
                    OnPrepareJsonInput(jo);
                    string postData = jo.Stringify();
                    byte[] d = Encoding.UTF8.GetBytes(postData);
                    // ContentLength is the UTF-8 byte count, not the character count; a character
                    // such as é takes two bytes.
                    request.ContentLength = d.Length;
                    int dLength = d.Length;
                    using (Stream s = request.GetRequestStream())
                    {
                        int read = 0, toRead;
                        do
                        {
                            // Writes at most 1020 bytes per pass and flushes each, so a 2500-byte
                            // body goes out as 1020, 1020 and 460. The do-while runs at least
                            // once; a zero-length body writes zero bytes and stops.
                            toRead = dLength - read >= 1020 ? 1020 : dLength - read;
                            s.Write(d, read, toRead);
                            s.Flush();
                            read += toRead;
                        }
                        while (read < dLength);
                    }
                }
                // HttpWebRequest throws a WebException for error statuses, so only successful
                // responses reach this block.
                using (HttpWebResponse resp = (HttpWebResponse)request.GetResponse())
                {
                    ResultCode = (int)resp.StatusCode;
                    string resultRaw = string.Empty;
                    using (Stream stream = resp.GetResponseStream())
                    {
                        if (stream != null)
                        {
                            using (StreamReader reader = new StreamReader(stream))
                            {
                                resultRaw = reader.ReadToEnd();
                            }
                        }
                    }
                    // A body of "ok" in any letter case, or an empty body, is replaced by a fixed
                    // JSON document. If parsing throws, the inner try does not catch it, so the
                    // call ends with 10001.
                    Result = resultRaw.ToLower() == "ok" || string.IsNullOrEmpty(resultRaw) ? JsonValue.Parse(StringDecryptor.Decrypt("<enc:IGTEMPTY>"))
                                : JsonValue.Parse(resultRaw);
                    try
                    {
                        PopulateResult();
                    }
                    catch (Exception)
                    {
                        // Replaces the HTTP status set above, so a successful call whose reply
                        // can't be mapped reports 10004.
                        ResultCode = 10004;
                    }
                }
            }
            catch (WebException we)
            {
                // Response is null when no HTTP reply arrived, for example after a DNS failure or
                // a timeout.
                HttpWebResponse httpResponse = we.Response as HttpWebResponse;
                // A refused connection skips both kinds of retry.
                if (we.InnerException != null && we.InnerException as SocketException != null && ((SocketException)we.InnerException).ErrorCode == 10061)
                {
                    ResultCode = 10061;
                }
                else
                {
                    // Only the first 401 gets an auth retry. Inside that retry Retried is true, so
                    // a second 401 falls to the else branch, where 401 is excluded from the
                    // reconnect retry, and ends as ResultCode 401.
                    if (!Retried && httpResponse != null && (int)httpResponse.StatusCode == 401)
                    {
                        // The override gets a chance to refresh the session before the repeat; if
                        // it returns false, the call ends with the 401.
                        if (ShouldRetryOnAuthFailure())
                        {
                            Retried = true;
                            // The nested call's return value is ignored; because it runs on the
                            // same instance, its ResultCode becomes this call's result.
                            Execute(wr, resetConnectionOnError, reqTimeoutInSec);
                            Retried = false;
                        }
                        else
                        {
                            ResultCode = (int)httpResponse.StatusCode;
                        }
                    }
                    else
                    {
                        // Any other failure except 404, 403, 401 and a cancel closes the pooled
                        // connections for this host and retries once with resetConnectionOnError off
                        // and a 15 second timeout, so a second failure reaches the status-code branch
                        // below.
                        if (resetConnectionOnError && we.Status != WebExceptionStatus.RequestCanceled &&
                            (httpResponse == null ||
                            ((int)httpResponse.StatusCode != 404 &&
                            (int)httpResponse.StatusCode != 403 &&
                            (int)httpResponse.StatusCode != 401)))
                        {

                            try
                            {
                                // oUri is already set here, because the request was created from
                                // it before any WebException could occur.
                                ServicePoint sp = System.Net.ServicePointManager.FindServicePoint(oUri);
                                if (sp != null)
                                {
                                    // Errors while closing are swallowed so that the retry below
                                    // still runs.
                                    sp.CloseConnectionGroup(sConnectionGroupName);
                                }
                            }
                            catch (Exception)
                            {

                            }
                            // Retried goes back to what it was, so a retry nested in an auth retry
                            // still leaves OnCallCompleted to the outermost call.
                            bool wasRetried = Retried;
                            Retried = true;
                            // Retried stays true through this call, so a 401 inside it is not
                            // retried for auth.
                            Execute(wr, false, 15);
                            Retried = wasRetried;
                        }
                        else
                        {

                            // With a reply present, for example a 500 after the reconnect retry,
                            // the HTTP status becomes the result.
                            if (we.Response != null)
                            {
                                if (we.Status == WebExceptionStatus.RequestCanceled)
                                {
                                    ResultCode = 10003;
                                }
                                else
                                {
                                    ResultCode = httpResponse != null ? (int)httpResponse.StatusCode : 10002;
                                }
                            }
                            else
                            {
                                // Without a reply, a timeout or name-resolution failure gives
                                // 10002 and a cancel gives 10003.
                                ResultCode = we.Status == WebExceptionStatus.RequestCanceled ? 10003 : 10002;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Covers every non-web failure, such as a bad address, a JSON parse error or an
                // exception from a hook.
                ResultCode = 10001;
            }
            // Nested retries skip this, so the hook runs once, in the outermost call.
            if (!Retried)
            {
                OnCallCompleted();
            }
            return ResultCode;
        }

        /// <summary>
        /// Passes no resetConnectionOnError or checksum, so the defaults apply: no retry and no
        /// checksum check.
        /// </summary>
        public async Task<int> DownloadFileAsync(string url,
                                                 string filePath,
                                                 string transferId = "",
                                                 FileTransferProgressIndicator progressHandler = null,
                                                 HttpWebRequest wr = null)
        {
            return await Task.Run(() => DownloadFile(url, filePath, transferId, progressHandler, wr));
        }

        /// <summary>
        /// Returns the HTTP status, 10002 when fewer bytes arrive than announced, 10005 on a
        /// checksum mismatch, or 10001 for other failures. Unlike Execute, resetConnectionOnError
        /// defaults to false here.
        /// </summary>
        public int DownloadFile(string url,
                                string filePath,
                                string transferId = "",
                                FileTransferProgressIndicator progressHandler = null,
                                HttpWebRequest wr = null,
                                bool resetConnectionOnError = false,
                                string fileChksm = "")
        {
            // The folder is created before the try block, so failures here reach the caller
            // instead of becoming 10001.
            if (!Directory.Exists(Path.GetDirectoryName(filePath)))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                FileUtils.PreventFolderFromAppearingInGallery(Path.GetDirectoryName(filePath));
            }
            // Data goes to this temporary path first, so filePath is only replaced after the
            // length and checksum checks pass.
            string tempFilePath = filePath + StringDecryptor.Decrypt("<enc:.tmp>");

            try
            {
                Uri oUri = new Uri(url);
                string sConnectionGroupName = oUri.Host;
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
                if (wr != null)
                {
                    wr = request;
                }

                if (request != null)
                {
                    request.ConnectionGroupName = sConnectionGroupName;
                    request.Headers.Add(StringDecryptor.Decrypt("<enc:SessionAuthHeaderName>"), StringDecryptor.Decrypt("<enc:empty>"));
                    request.Headers.Add(StringDecryptor.Decrypt("<enc:SessionAuthHeaderNameHashed>"), StringDecryptor.Decrypt("<enc:empty>"));

                    request.KeepAlive = true;
                    request.Proxy = null;
                    request.ReadWriteTimeout = 60000;
                    // Both timeouts here are fixed at 60 seconds and do not depend on any
                    // parameter.
                    request.Timeout = 60000;
                    request.ServicePoint.ConnectionLimit = 5;

                    using (WebResponse response = request.GetResponse())
                    {
                        if (response != null)
                        {
                            // ContentLength is -1 when the server sends no length; then no
                            // progress is reported and the length check is skipped.
                            long responseSize = response.ContentLength;
                            using (Stream stream = response.GetResponseStream())
                            {
                                // Each Read waits at most 20 seconds for data.
                                stream.ReadTimeout = 20000;
                                using (var writeStream = File.Create(tempFilePath))
                                {
                                    var buffer = new byte[4096];
                                    int read;
                                    int sum = 0;
                                    int prog = 0;
                                    DateTime tNow = DateTime.Now;
                                    // Starting five seconds in the past makes the first chunk
                                    // report progress at once; after that, reports come at most
                                    // once per second.
                                    DateTime last = tNow.AddSeconds(-5);
                                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                                    {
                                        writeStream.Write(buffer, 0, read);
                                        sum += read;
                                        if (progressHandler != null && responseSize > 0)
                                        {
                                            tNow = DateTime.Now;
                                            TimeSpan elapsed = tNow.Subtract(last);
                                            if (elapsed.TotalSeconds >= 1)
                                            {
                                                // 100L makes the product a long before the division,
                                                // so 1,500,000 of 3,000,000 bytes gives 50 without
                                                // overflow. No report follows the loop, so the last
                                                // value passed may be below 100.
                                                prog = (int)(100L * sum / responseSize);
                                                progressHandler(transferId, prog);
                                                last = tNow;
                                            }
                                        }
                                    }
                                    writeStream.Flush();
                                    writeStream.Close();
                                    // A short transfer, such as 900 of 1000 announced bytes,
                                    // deletes the temporary file and returns 10002.
                                    if (responseSize > 0 && sum != responseSize)
                                    {
                                        File.Delete(tempFilePath);
                                        return 10002;
                                    }
                                }

                                // An empty fileChksm skips the check; otherwise the strings must
                                // match exactly.
                                if (!string.IsNullOrEmpty(fileChksm))
                                {
                                    string downloadedChksm = FileUtils.GetFileChecksum(tempFilePath);
                                    if (downloadedChksm != fileChksm)
                                    {
                                        File.Delete(tempFilePath);
                                        return 10005;
                                    }
                                }

                                // File.Move throws when the destination exists, so the old file is
                                // deleted first.
                                if (File.Exists(filePath))
                                {
                                    File.Delete(filePath);
                                }
                                File.Move(tempFilePath, filePath);
                            }
                        }
                        // Only success statuses get this far; a success other than 200 deletes the
                        // file that was just moved into place but still returns its status.
                        if (((HttpWebResponse)response).StatusCode != HttpStatusCode.OK)
                        {
                            File.Delete(filePath);
                        }
                        return (int)((HttpWebResponse)response).StatusCode;
                    }
                }
            }
            catch (WebException webException)
            {
                // Any failure deletes the partial temporary file; filePath is kept.
                File.Delete(tempFilePath);

                // The retry passes false for resetConnectionOnError, so each download is retried
                // at most once; it keeps the original checksum.
                if (webException.Response == null && resetConnectionOnError)
                {
                    // A missing Response means no HTTP reply arrived, such as a timeout or a
                    // failed connection.
                    return DownloadFile(url, filePath, transferId, progressHandler, wr, false, fileChksm);
                }

                HttpWebResponse httpResponse = webException.Response as HttpWebResponse;
                if (httpResponse != null)
                {
                    // Statuses other than 404, 401, 500 and 403, for example 503, get one more
                    // attempt; those four are returned directly.
                    if (resetConnectionOnError &&
                        httpResponse.StatusCode != HttpStatusCode.NotFound &&
                        httpResponse.StatusCode != HttpStatusCode.Unauthorized &&
                        httpResponse.StatusCode != HttpStatusCode.InternalServerError &&
                        httpResponse.StatusCode != HttpStatusCode.Forbidden)
                    {
                        return DownloadFile(url, filePath, transferId, progressHandler, wr, false, fileChksm);
                    }
                    else
                    {
                        return (int)httpResponse.StatusCode;
                    }
                }
                else if (resetConnectionOnError)
                {
                    return DownloadFile(url, filePath, transferId, progressHandler, wr, false, fileChksm);
                }
            }
            catch (Exception)
            {
                // Non-web failures clean up the temporary file and fall through to 10001.
                File.Delete(tempFilePath);
            }
            // Also reached by a WebException that has no HTTP status and no retry left.
            return 10001;
        }
    }
}
