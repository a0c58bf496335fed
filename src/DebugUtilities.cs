/*
 * Debugging aids: a bug report screenshot into the profile folder (F12 in debug mode, or after an
 * error), and saving raw RGB pixels as a TGA image.
 */
using System;
using System.IO;

namespace TE
{
    public static class DebugUtilities
    {
        public static void CreateBugReportWithScreenshot(bool afterError)
        {
            string screenshotPath = FileHandling.PathProfiles + "BugReport_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".jpg";
            Log.Write((afterError ? "Bug report after an error" : "Bug report") + ", see the log '" + Log.LogFileName + "' and the screenshot '" + screenshotPath + "'.");
            if (GraphicsManager.Renderer != null)
            {
                GraphicsManager.Renderer.CapturescreenNextFrame(screenshotPath, false, null);
            }
        }

        public static void KeyDownHandler(Key key)
        {
            if (PrivateConfig.DebugModeEnabled && key == Key.F12)
            {
                CreateBugReportWithScreenshot(false);
            }
        }

        /// <summary>
        /// Saves 24-bit RGB pixels, bottom row first, as an uncompressed TGA file.
        /// </summary>
        public static void SaveTGAImage(byte[] rgbData, int width, int height, string fullFilename)
        {
            byte[] header = new byte[18];
            header[2] = 2;
            header[12] = (byte)(width & 0xFF);
            header[13] = (byte)(width >> 8);
            header[14] = (byte)(height & 0xFF);
            header[15] = (byte)(height >> 8);
            header[16] = 24;

            byte[] bgrData = new byte[width * height * 3];
            for (int i = 0; i < bgrData.Length; i += 3)
            {
                bgrData[i] = rgbData[i + 2];
                bgrData[i + 1] = rgbData[i + 1];
                bgrData[i + 2] = rgbData[i];
            }

            using (FileStream fs = new FileStream(fullFilename, FileMode.Create, FileAccess.Write))
            {
                fs.Write(header, 0, header.Length);
                fs.Write(bgrData, 0, bgrData.Length);
            }
        }
    }
}
