using System;
using System.Threading;

namespace TE
{
    /// <summary>
    /// The threaded twin of HttpFetcher: fetches the page on a background thread, so the caller polls
    /// PageFetchState each frame (Fetching until the page is in or the request fails) and then reads PageSource.
    /// </summary>
    public class HttpFetcherThreaded
    {
        private volatile HttpFetchState pageFetchState = HttpFetchState.Fetching;
        private volatile bool killed;

        public HttpFetcherThreaded(string url, int timeOutMilliseconds)
        {
            Thread thread = new Thread(() => Fetch(url, timeOutMilliseconds));
            thread.IsBackground = true;
            thread.Name = "HttpFetcherThreaded";
            thread.Start();
        }

        public string PageSource { get; private set; }

        public HttpFetchState PageFetchState
        {
            get { return pageFetchState; }
        }

        /// <summary>
        /// Gives up the request: its answer, if one still comes, is dropped, and the state reads Error.
        /// </summary>
        public void KillConnection()
        {
            killed = true;
            pageFetchState = HttpFetchState.Error;
        }

        private void Fetch(string url, int timeOutMilliseconds)
        {
            HttpFetcher fetcher = null;
            try
            {
                fetcher = new HttpFetcher(url, timeOutMilliseconds);
            }
            // A bad URL or a broken stream ends the fetch as an error rather than the program.
            catch (Exception) { }

            if (killed)
            {
                return;
            }

            if (fetcher != null && fetcher.pageFetchState == HttpFetchState.Finished)
            {
                PageSource = fetcher.pageSource;
                pageFetchState = HttpFetchState.Finished;
            }
            else
            {
                pageFetchState = HttpFetchState.Error;
            }
        }
    }
}
