/*
 * Downloads an installer from a configurable URL, runs it with the runas verb and deletes the
 * downloaded file afterwards. Main calls upgradeToLatestVersion, which probes the URL, starts an
 * asynchronous download and then polls every two seconds. The static fields carry progress,
 * completion and the file path between the WebClient event handlers and the polling loop.
 */
using System;
using System.Net;
using System.IO;
using System.Diagnostics;
using System.Threading;

namespace FreeAdminTools_Upgrader
{
    static class Program
    {
        public static int downloadProgress = 0;
        public static bool downloadFinished = false;
        public static string tempDownloadFile = "";
        public static string downloadUrl = System.Environment.GetEnvironmentVariable("DOWNLOAD_URL") ?? "https://downloads.example/cgi-bin/download_exe?id=65";

        /// <summary>
        /// Sends a GET with a 3-second timeout and returns true only on HTTP 200; a WebException
        /// counts as no connectivity.
        /// </summary>
        static bool checkConnectivity()
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(downloadUrl);
            request.Timeout = 3000;
            request.Method = WebRequestMethods.Http.Get;

            try
            {
                using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (WebException)
            {
                return false;
            }
        }

        static void startDownload()
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.DownloadProgressChanged += ((s,e) => { downloadProgress = e.ProgressPercentage; });
                    // A failed or cancelled download resets progress to 0, so the later check for
                    // 100 fails even though the finished flag is set.
                    client.DownloadFileCompleted += ((s,e) => { if (e.Error != null || e.Cancelled) downloadProgress = 0; downloadFinished = true; });
                    tempDownloadFile = System.Environment.GetEnvironmentVariable("windir").ToString() + "\\Temp\\DesktopCentral_Free_Windows_Admin_Tools.exe";
                    client.DownloadFileAsync(new Uri(downloadUrl), tempDownloadFile);
                }
            }
            catch (Exception)
            {
                // If starting the download throws, for example because windir is unset, setting
                // the flag lets the wait loop exit at once.
                downloadFinished = true;
            }
        }

        public static bool upgradeToLatestVersion()
        {
            try
            {
                if (checkConnectivity())
                {
                    startDownload();
                }
                else
                {
                    downloadFinished = true;
                }
                // Each pass sends another probe, so a dropped connection ends the wait with
                // downloadFinished still false and the method returns false.
                while (!downloadFinished && checkConnectivity())
                {
                    Thread.Sleep(2000);
                }
                if (downloadFinished && downloadProgress == 100)
                {
                    Process proc = new Process();
                    proc.StartInfo.FileName = "DesktopCentral_Free_Windows_Admin_Tools.exe";
                    proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(tempDownloadFile);
                    proc.StartInfo.Verb = "runas";
                    proc.Start();
                    // The installer must exit before the file below is deleted.
                    proc.WaitForExit();
                    proc.Dispose();
                }
                if (File.Exists(tempDownloadFile))
                {
                    File.Delete(tempDownloadFile);
                }
                return downloadFinished && downloadProgress == 100;
            }
            catch (Exception)
            {
                return false;
            }
        }

        [STAThread]
        static void Main()
        {
            upgradeToLatestVersion();
        }
    }
}
