/*
 * Tests whether a URL answers a GET request sent through the system default proxy with default
 * credentials, and hands that proxy back for later downloads. IsInternetAccesibleForDownloadFiles
 * calls CheckInternet up to three times and stops at the first HTTP 200. When an attempt throws,
 * it logs the exception and stores its message in msg.
 */
using System;
using System.Net;
using System.Reflection;

namespace XbrlConverter.Model
{
    public static class InternetAccessChecker
    {
        static log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Проверяет доступность интернет ресурса с перехватом ошибок и определением дефолтных настроек прокси-сервер для доступа к файлам из сети
        /// </summary>
        internal static bool IsInternetAccesibleForDownloadFiles(out IWebProxy defaultWebProxy, ref string msg, string url)
        {
            bool hasInternet = false;
            defaultWebProxy = null;

            int iTryCheckInternet = 0;

            do
            {
                iTryCheckInternet++;

                if (iTryCheckInternet > 1)
                {
                    log.Info("Повторная проверка доступа к " + url);
                }

                try
                {
                    // msg is written only when an attempt throws, so after a later success it
                    // still holds the earlier error, and if no attempt throws it keeps the
                    // caller's value.
                    InternetAccessChecker.CheckInternet(out defaultWebProxy, out hasInternet, url);
                }
                catch (Exception ex)
                {
                    hasInternet = false;
                    msg = ex.Message;
                    log.Error("Ошибка при проверке доступа к " + url, ex);
                }

            } while (!hasInternet && iTryCheckInternet < 3);

            return hasInternet;
        }

        public static void CheckInternet(out IWebProxy defaultWebProxy, out bool hasInternet, string url)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            defaultWebProxy = WebRequest.DefaultWebProxy;
            defaultWebProxy.Credentials = CredentialCache.DefaultCredentials;

            request.Proxy = defaultWebProxy;
            request.UserAgent = "Mozilla/4.0 (compatible; MSIE 7.0; Windows NT 5.1)";
            // 10,000 ms per request, so three failed attempts can take about 30 seconds before
            // false is returned.
            request.Timeout = 10000;

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                // Only status 200 counts; GetResponse throws WebException for error statuses, and
                // that exception is caught by the retrying caller.
                hasInternet = response.StatusCode == HttpStatusCode.OK;

                response.Close();
            }
        }

    }
}
