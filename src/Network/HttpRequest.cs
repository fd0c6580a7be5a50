/*
 * Runs a GET or form-encoded POST with a new HttpClient per call, optionally sending Basic
 * credentials, and turns either the response or any caught exception into a ResultEventArgs. Each
 * public request method stores a new CancellationTokenSource in the shared source field and builds
 * a Progress object whose handler passes the result through Linq.UI.InvokeIfRequired to OnReceive.
 * The private work method then performs the I/O and reports one result, unless building the form
 * content throws first. Because the public methods are async void, callers cannot await them and
 * learn the outcome only through Receive and Log.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Policy;
using System.Text;
using System.Runtime.Serialization.Json;
using System.Threading.Tasks;
using System;
using System.Net;
using System.Threading;


namespace Network
{
    /// <summary>
    /// Sends one GET or POST per call and hands the outcome to Receive on the context captured when
    /// the call started. A failed or cancelled request raises Receive with HttpStatusOk false,
    /// StatusCode 0 and the reason as Response.
    /// </summary>
    internal class HttpRequest : IProgress<HttpRequest.ResultEventArgs>
    {
        /// <summary>
        /// Each request method replaces this, so Cancel reaches only the most recently started
        /// request; it stays null until the first request starts.
        /// </summary>
        private CancellationTokenSource source;

        /// <summary>
        /// Plain settable carrier for one outcome; a completed response fills all four properties,
        /// while a caught exception fills only HttpStatusOk and Response and leaves Header null.
        /// </summary>
        public class ResultEventArgs : EventArgs
        {
            private bool _httpStatusOk;
            private int _statusCode;
            private string _response;
            private string _header;

            public bool HttpStatusOk
            {
                get { return _httpStatusOk; }
                set { _httpStatusOk = value; }
            }

            public int StatusCode
            {
                get { return _statusCode; }
                set { _statusCode = value; }
            }

            public string Response
            {
                get { return _response; }
                set { _response = value; }
            }

            /// <summary>
            /// The response header collection rendered as text; content headers such as
            /// Content-Type belong to the response content and are not part of it.
            /// </summary>
            public string Header
            {
                get { return _header; }
                set { _header = value; }
            }
        }

        /// <summary>
        /// Returns at its first await, so the result arrives later through Receive and never as a
        /// return value.
        /// </summary>
        public async void HttpPost(string url, IEnumerable<KeyValuePair<string, string>> values)
        {
            source = new CancellationTokenSource();
            CancellationToken cToken = source.Token;
            // Creating the Progress here, before any await, fixes the context its handler runs on;
            // the work method continues on pool threads after its ConfigureAwait(false) awaits.
            var progress = new Progress<ResultEventArgs>();
            progress.ProgressChanged += (sender, res) =>
            {
                ResultEventArgs info = res as ResultEventArgs;
                // Receive fires for completed responses, including non-2xx ones, and for requests
                // that threw or were cancelled.
                if (info != null)
                {
                    Linq.UI.InvokeIfRequired(() =>
                    {                        
                        OnReceive(info);
                    });
                }
            };          

            // Because this is async void, an exception that HttpPostWork does not catch, such as
            // one from building the form content, is rethrown on the caller's context instead of
            // reaching Receive.
            await HttpPostWork(url, values,null,null, progress, cToken);
        }

        /// <summary>
        /// Same flow as the plain POST, but it sends Basic credentials and writes a fixed message
        /// to Log just before every Receive, whatever the outcome.
        /// </summary>
        public async void HttpPost(string url,string userName,string userPassword,IEnumerable<KeyValuePair<string, string>> values)
        {
            source = new CancellationTokenSource();
            CancellationToken cToken = source.Token;
            var progress = new Progress<ResultEventArgs>();
            progress.ProgressChanged += (sender, res) =>
            {
                ResultEventArgs info = res as ResultEventArgs;
                if (info != null)
                {
                    Linq.UI.InvokeIfRequired(() =>
                    {
                        OnLog("HTTPの認証が必要な状態を検出しました。成功しているわかりません。");
                        OnReceive(info);
                    });
                }
            };

            await HttpPostWork( url, values, userName, userPassword, progress, cToken);
        }

        private async Task HttpPostWork(string url, IEnumerable<KeyValuePair<string, string>> values,string userName,string userPassword, IProgress<ResultEventArgs> progress, CancellationToken token)
        {
            ResultEventArgs Result = null;
            // This is built before the try, so an exception here, for example from null values,
            // escapes instead of becoming a failed result.
            FormUrlEncodedContent contents = new FormUrlEncodedContent(values);
            string responseString = null;
            try
            {
                // The client and handler are disposed when the block ends; with AllowAutoRedirect
                // the reported status and body come from the final response after any redirects.
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }))
                {
                    // Both must be non-null or no Authorization header is sent. Example: user "a"
                    // and password "b" give "a:b", UTF-8 bytes 61 3A 62, sent as "Basic YTpi".
                    if (userName != null && userPassword != null)
                    {
                        var byteArray = new UTF8Encoding().GetBytes(userName + ":" + userPassword);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                    }                    
                    // The rest of the method may run on a pool thread, which is fine because the
                    // result leaves only through progress.
                    var httpRes = await client.PostAsync(url, contents, token).ConfigureAwait(false);
                    if (httpRes != null)
                    {
                        // The body is read for every status, so a 404 or 500 still delivers its
                        // text in Response, with HttpStatusOk false.
                        responseString = await httpRes.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var headers = httpRes.Headers;
                        client.CancelPendingRequests();
                        Result = new ResultEventArgs()
                        {
                            HttpStatusOk = httpRes.IsSuccessStatusCode,
                            StatusCode = (int)httpRes.StatusCode,
                            Response = responseString,
                            Header = headers.ToString(),
                        };
                    }
                    else
                    {
                        Result = null;
                    }
                }
            }
            catch (Exception Ex)
            {
                // Network errors, timeouts and cancellation all end here as a failed result.
                Result = new ResultEventArgs() { HttpStatusOk = false, Response = Ex.Message };
                // The return keeps the failed result from being reported a second time below.
                progress.Report(Result);
                return;
            }
            // A null Result is still reported, but the handler's null check then skips Receive.
            progress.Report(Result);
        }

        /// <summary>
        /// GET counterpart of the plain POST, with the same per-call source and Progress setup.
        /// </summary>
        public async void HttpGet(string url)
        {
            source = new CancellationTokenSource();
            CancellationToken cToken = source.Token;
            var progress = new Progress<ResultEventArgs>();
            progress.ProgressChanged += (sender, res) =>
            {
                ResultEventArgs info = res as ResultEventArgs;
                if (info != null)
                {
                    Linq.UI.InvokeIfRequired(() =>
                    {                        
                        OnReceive(info);
                    });
                }
            };

            await HttpGetWork(url,null,null,progress, cToken);

        }

        /// <summary>
        /// GET with Basic credentials; like the credentialed POST, it logs the same fixed message
        /// before each Receive.
        /// </summary>
        public async void HttpGet(string url,string userName,string userPassword)
        {
            source = new CancellationTokenSource();
            CancellationToken cToken = source.Token;
            var progress = new Progress<ResultEventArgs>();
            progress.ProgressChanged += (sender, res) =>
            {
                ResultEventArgs info = res as ResultEventArgs;
                if (info != null)
                {
                    Linq.UI.InvokeIfRequired(() =>
                    {
                        OnLog("HTTPの認証が必要な状態を検出しました。成功しているわかりません。");
                        OnReceive(info);
                    });
                }
            };

            await HttpGetWork(url, userName, userPassword, progress, cToken);

        }

        /// <summary>
        /// Mirrors HttpPostWork without a body; everything after the declarations sits inside the
        /// try, so any exception becomes a failed result.
        /// </summary>
        private async Task HttpGetWork(string url,string userName,string userPassword, IProgress<ResultEventArgs> progress, CancellationToken token)
        {
            ResultEventArgs Result = null;
            string responseString = null;
            try
            {
                using (var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = true }))
                {
                    if (userName != null && userPassword != null)
                    {
                        var byteArray = new UTF8Encoding().GetBytes(userName + ":" + userPassword);
                        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(byteArray));
                    }
                    var httpRes = await client.GetAsync(url, token).ConfigureAwait(false);
                    if (httpRes != null)
                    {
                        responseString = await httpRes.Content.ReadAsStringAsync().ConfigureAwait(false);
                        var headers = httpRes.Headers;
                        client.CancelPendingRequests();
                        Result = new ResultEventArgs()
                        {
                            HttpStatusOk = httpRes.IsSuccessStatusCode,
                            StatusCode = (int)httpRes.StatusCode,
                            Response = responseString,
                            Header = headers.ToString(),
                        };
                    }
                    else
                    {
                        Result = null;
                    }
                }
            }
            catch (Exception Ex)
            {
                Result = new ResultEventArgs() { HttpStatusOk = false, Response = Ex.Message };
                progress.Report(Result);
                return;
            }
            progress.Report(Result);
        }

        /// <summary>
        /// Cancels the latest request's token; a PostAsync or GetAsync still running then throws
        /// and Receive gets a failed result carrying the cancellation message. Call this only after
        /// a request method has run, because source is null before that.
        /// </summary>
        public void Cancel()
        {
            source.Cancel();
        }

        public event EventHandler<ResultEventArgs> Receive;
        /// <summary>
        /// The delegate is copied first so that a handler removed on another thread between the
        /// check and the call cannot leave a null to invoke.
        /// </summary>
        protected virtual void OnReceive(ResultEventArgs args)
        {
            EventHandler<ResultEventArgs> tmp = this.Receive;
            if (tmp != null)
            {
                tmp(this, args);
            }
        }

        public event EventHandler<ResultEventArgs> ReceiveThreadSave;
        protected virtual void OnReceiveThreadSave(ResultEventArgs args)
        {
            EventHandler<ResultEventArgs> tmp = this.ReceiveThreadSave;
            if (tmp != null)
            {
                tmp(this, args);
            }
        }

        /// <summary>
        /// This is the class's own IProgress entry point: it raises ReceiveThreadSave at once on
        /// the calling thread, with no context switch and no null check on value.
        /// </summary>
        public void Report(ResultEventArgs value)
        {
            OnReceiveThreadSave(value);
        }

        /// <summary>
        /// Within the shown methods, only the credentialed request variants raise this.
        /// </summary>
        public event EventHandler<string> Log;
        protected virtual void OnLog(string info)
        {
            EventHandler<string> tmp = this.Log;
            if (tmp != null)
            {
                tmp(this, info);
            }
        }

    }
}
