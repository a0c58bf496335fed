/*
 * Downloads a web page synchronously inside the constructor, blocking the caller while the request
 * runs under the given timeout. The outcome is exposed through the public pageSource and
 * pageFetchState fields, and pageSource stays null unless the state is Finished.
 */
using System.Net;
using System.Text;
using System.IO;
using System.Threading;

namespace TE
{
    public class HttpFetcher
    {
        public string pageSource;
        public HttpFetchState pageFetchState;

        public HttpFetcher(string url, int timeOutMilliseconds)
        {
            StringBuilder sb = new StringBuilder();
            byte[] buf = new byte[8192];
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            request.UserAgent = "TrueEngine";
            request.Timeout = timeOutMilliseconds;

            HttpWebResponse response = null;
            try
            {
                // Timeouts, failed connections and non-success HTTP statuses surface here as
                // WebException, which leaves response null and the state Error.
                response = (HttpWebResponse)request.GetResponse();
            }
            // Catch errors to avoid web exceptions like handshake.
            catch (WebException){ }

            if (response != null && response.StatusCode == HttpStatusCode.OK)
            {
                Stream s = response.GetResponseStream();

                string tempString = null;
                int nCount = 0;

                do
                {
                    nCount = s.Read(buf, 0, buf.Length);

                    if (nCount != 0)
                    {
                        // Each chunk is decoded as ASCII, so bytes above 127 become '?'. Because
                        // the encoding is single-byte, no character is split across chunk
                        // boundaries.
                        tempString = Encoding.ASCII.GetString(buf, 0, nCount);
                        sb.Append(tempString);
                    }
                }
                while (nCount > 0);

                // Frees the connection; only two at a time are open to one host.
                response.Close();
                pageSource = sb.ToString();

                pageFetchState = HttpFetchState.Finished;
            }
            else
            {
                response?.Close();
                pageFetchState = HttpFetchState.Error;
            }
        }

    }
}
