/*
 * Downloads a URL's body as a string asynchronously. SendStringHttp starts a web request. The
 * response callback reads the whole body and raises HttpClientDownloadStringCompleted on the UI
 * dispatcher. A WebException yields an empty string, so subscribers receive "" on a network or
 * HTTP failure rather than an exception.
 */
using System;
using System.IO;
using System.Net;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace Jiong.Source.HttpClient
{
    public delegate void HttpClientDelegate(string result);
    public class HttpClient
    {
        public event HttpClientDelegate HttpClientDownloadStringCompleted;

        public HttpClient()
        {

        }

        public void SendStringHttp(string url)
        {
            var webRequest = WebRequest.Create(url);
            webRequest.BeginGetResponse(ResponseCallback, webRequest);
        }

        private void ResponseCallback(IAsyncResult asyncResult)
        {
            var contents = "";
            try
            {
                var webrequest = (HttpWebRequest)asyncResult.AsyncState;
                var webResponse = webrequest.EndGetResponse(asyncResult);
                using (Stream s = webResponse.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(s))
                    {
                        contents = sr.ReadToEnd();
                        System.Diagnostics.Debug.WriteLine("contents:" + contents);
                    }
                }
            }
            catch (WebException)
            {
            }
            // Posting through the dispatcher lets subscribers touch UI elements. The event is
            // raised without a null check, so at least one subscriber must be attached by then.
            Deployment.Current.Dispatcher.BeginInvoke(() => { HttpClientDownloadStringCompleted(contents); });
        }
    }
}
