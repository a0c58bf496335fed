using System;
using System.Diagnostics;

namespace TE
{
    public class WebBrowserOpener
    {
        public static bool Open(string url)
        {
            try
            {
                Process p = Process.Start(url);
            }
            catch (Exception e)
            {
                e.Handle();
                return false;
            }
            return true;
        }
    }
}
